// Stand-in for the SharePoint host: only the members that ZenmeRa calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public class SPFarm
    {
        public Hashtable Properties { get; } = new Hashtable();
        /// <summary>
        /// Lists only the machine running the code, whereas a SharePoint farm lists every server
        /// joined to it.
        /// </summary>
        public List<string> Servers { get; } = new List<string> { Environment.MachineName };

        // The configuration database: one file, shared by the feature host and the web server.
        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("SPFARM_FILE") ?? Path.Combine(Path.GetTempPath(), "spfarm.bin"); }
        }

        public static SPFarm Local
        {
            get
            {
                if (!File.Exists(FilePath))
                {
                    // A missing file gives an empty farm here, whereas SharePoint's SPFarm.Local
                    // gives null on a server not joined to any farm.
                    return new SPFarm();
                }
                using (var stream = File.OpenRead(FilePath))
                {
                    return (SPFarm)new BinaryFormatter().Deserialize(stream);
                }
            }
        }

        public void Update()
        {
            using (var stream = File.Create(FilePath))
            {
                new BinaryFormatter().Serialize(stream, this);
            }
        }
    }
}

namespace Microsoft.SharePoint
{
    public class SPPropertyBag : StringDictionary
    {
        // Nothing to persist to: the stand-in's webs live in memory only.
        public void Update()
        {
        }
    }

    public class SPWeb
    {
        public bool AllowUnsafeUpdates { get; set; }
        public SPPropertyBag Properties { get; } = new SPPropertyBag();
    }

    public class SPFeatureReceiverProperties
    {
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public sealed class SPMonitoredScope : IDisposable
    {
        public SPMonitoredScope(string name)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : System.Web.UI.Page
    {
    }
}
