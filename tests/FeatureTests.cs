/*
 * Runs feature activation and deactivation in-process through the stsadm entry point and checks
 * the farm properties they leave behind. Farm points SPFARM_FILE at one temporary file for the
 * whole test run and deletes that file around each test, so each test starts without a farm file.
 * Get and Set read and write single properties through SPFarm.Local. Parallel runs are switched
 * off because the tests share that variable, that file and, in one test, the error stream.
 */
using System;
using System.IO;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Farm : IDisposable
{
    /// <summary>
    /// The folder holding src and stubs, four levels above the test output folder.
    /// </summary>
    internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    /// <summary>
    /// Static, so all tests and the page server started by Site use the same file.
    /// </summary>
    internal static readonly string FarmFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".farm");

    public Farm()
    {
        Environment.SetEnvironmentVariable("SPFARM_FILE", FarmFile);
        File.Delete(FarmFile);
    }

    public void Dispose()
    {
        File.Delete(FarmFile);
    }

    internal static int Run(string operation)
    {
        return Stsadm.Main(new[] { "-o", operation, "-filename", Path.Combine(Root, "src/Features/ZenmeRa/Feature.xml") });
    }

    internal static object Get(string name)
    {
        return SPFarm.Local.Properties[name];
    }

    internal static void Set(string name, object value)
    {
        // Loads the whole farm, changes one key and writes it all back, so the other stored
        // properties stay.
        var farm = SPFarm.Local;
        farm.Properties[name] = value;
        farm.Update();
    }
}

public class FeatureTests : Farm
{
    [Fact]
    public void ActivationStoresVersionInstallTimeAndConfig()
    {
        Assert.Equal(0, Run("activatefeature"));
        Assert.Equal(new Version(1, 0, 0, 0), Get("HarePointKnowledgeBaseVersion"));
        var installed = (DateTime)Get("HarePointKnowledgeBaseInstallTime");
        Assert.InRange(DateTime.Now - installed, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.NotNull(Get("HarePointKnowledgeBaseGlobalConfig"));

        Assert.Equal(0, Run("activatefeature"));
        Assert.Equal(installed, Get("HarePointKnowledgeBaseInstallTime"));

        // An install time 40 days back is past the 30-day trial; with an older version stored,
        // activation resets it.
        Set("HarePointKnowledgeBaseInstallTime", installed.AddDays(-40));
        Set("HarePointKnowledgeBaseVersion", new Version(0, 9));
        Assert.Equal(0, Run("activatefeature"));
        Assert.True((DateTime)Get("HarePointKnowledgeBaseInstallTime") >= installed);

        // A version stored as another type reads as none.
        Set("HarePointKnowledgeBaseInstallTime", installed.AddDays(-40));
        Set("HarePointKnowledgeBaseVersion", "1.0.0.0");
        Assert.Equal(0, Run("activatefeature"));
        Assert.True((DateTime)Get("HarePointKnowledgeBaseInstallTime") >= installed);
        Assert.Equal(new Version(1, 0, 0, 0), Get("HarePointKnowledgeBaseVersion"));
    }

    [Fact]
    public void DeactivationRemovesConfig()
    {
        Run("activatefeature");
        Assert.Equal(0, Run("deactivatefeature"));
        Assert.False(SPFarm.Local.Properties.ContainsKey("HarePointKnowledgeBaseGlobalConfig"));
    }

    [Fact]
    public void UnreadableFarmFailsActivationButNotDeactivation()
    {
        // Text that is not a serialized farm makes SPFarm.Local throw.
        File.WriteAllText(FarmFile, "garbage");
        var log = new StringWriter();
        var error = Console.Error;
        Console.SetError(log);
        try
        {
            Assert.NotEqual(0, Run("activatefeature"));
            Assert.Contains("Unable to update global config", log.ToString());
            Assert.Equal(0, Run("deactivatefeature"));
            Assert.Contains("Unable to remove global config", log.ToString());
        }
        finally
        {
            Console.SetError(error);
        }
    }
}
