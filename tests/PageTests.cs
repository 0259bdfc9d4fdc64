/*
 * Starts the web server script once per test class on a free loopback port, handing it the same
 * farm file as Farm, and tests the licensing page over HTTP. Open fetches the page and Save
 * replays its form postback. Farm deletes the file before each test while the server keeps
 * running, so each test sees the page with no farm stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.SharePoint.Administration;
using Xunit;

public class Site : IDisposable
{
    public readonly Process Serve;
    /// <summary>
    /// Redirects are not followed, so a test can check a 302 response and its Location header.
    /// </summary>
    public readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
    public readonly string Url;

    public Site()
    {
        // Port 0 lets the system pick a free port, which is then released so the server can bind
        // it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var start = new ProcessStartInfo("bash", Path.Combine(Farm.Root, "stubs/serve")) { UseShellExecute = false };
        start.EnvironmentVariables["PORT"] = port.ToString();
        start.EnvironmentVariables["SPFARM_FILE"] = Farm.FarmFile;
        Serve = Process.Start(start);
        Url = "http://127.0.0.1:" + port + "/_admin/HarePoint/KnowledgeBase/licensing.aspx";
        // Polls for about a minute, 120 times at 500 ms apart; a refused connection surfaces from
        // .Result as AggregateException and is retried.
        for (var i = 0; i < 120; i++)
        {
            try
            {
                if (Client.GetAsync(Url).Result.IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch (AggregateException)
            {
            }
            Thread.Sleep(500);
        }
    }

    public void Dispose()
    {
        Process.Start("kill", Serve.Id.ToString()).WaitForExit();
        Serve.WaitForExit();
    }
}

public class PageTests : Farm, IClassFixture<Site>
{
    readonly Site site;

    public PageTests(Site site)
    {
        this.site = site;
    }

    string Open()
    {
        return site.Client.GetStringAsync(site.Url).Result;
    }

    HttpResponseMessage Save(string keys)
    {
        // The page is fetched first for the hidden view state and event validation values that
        // ASP.NET expects back in a postback; a field not found in the page is sent empty.
        var page = Open();
        var form = new Dictionary<string, string> { { "txtLicenseKeys", keys }, { "cmdSave", "Save" } };
        foreach (var name in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
        {
            form[name] = Regex.Match(page, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        }
        return site.Client.PostAsync(site.Url, new FormUrlEncodedContent(form)).Result;
    }

    [Fact]
    public void ViewShowsStatusBeforeAndAfterActivation()
    {
        var page = Open();
        Assert.Contains("Version 1.0.0.0", page);
        Assert.Contains("Trial version has expired.", page);
        Assert.Contains("1 server detected where the programme has to be licensed.", page);
        Run("activatefeature");
        // Activation records the install time as now, so TrialDaysLeft is the ceiling of 30 days
        // less a few seconds, which is 30.
        Assert.Contains("Trial version: 30 days left.", Open());
    }

    [Fact]
    public void SaveStoresEmptyKeysAndRefusesAKey()
    {
        var refused = Save("AAA  bbb").Content.ReadAsStringAsync().Result;
        Assert.Contains("You cannot mix keys of different type.", refused);
        Assert.Contains("AAA; bbb</textarea>", refused);
        Assert.False(File.Exists(FarmFile));

        var saved = Save("");
        Assert.Equal(HttpStatusCode.Found, saved.StatusCode);
        Assert.Equal(new Uri(site.Url).AbsolutePath, saved.Headers.Location.OriginalString);
        Assert.Equal("", Get("HarePointKnowledgeBaseKeys"));
        Assert.True(SPFarm.Local.Properties.ContainsKey("HarePointKnowledgeBaseInstallTime"));
    }
}
