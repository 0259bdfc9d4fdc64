// Stand-in for stsadm: activates or deactivates a feature from its manifest.
using System;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.SharePoint;

public static class Stsadm
{
    public static int Main(string[] args)
    {
        try
        {
            var operation = args[Array.IndexOf(args, "-o") + 1];
            // Opens the manifest path as given, whereas stsadm resolves -filename relative to the
            // features folder.
            var manifest = XDocument.Load(args[Array.IndexOf(args, "-filename") + 1]).Root;
            var receiver = (SPFeatureReceiver)Assembly.Load(manifest.Attribute("ReceiverAssembly").Value)
                .CreateInstance(manifest.Attribute("ReceiverClass").Value, false);
            if (operation == "activatefeature")
            {
                receiver.FeatureActivated(new SPFeatureReceiverProperties());
            }
            else if (operation == "deactivatefeature")
            {
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties());
            }
            else
            {
                throw new ArgumentException("Usage: stsadm -o activatefeature|deactivatefeature -filename PATH");
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
        Console.WriteLine("Operation completed successfully.");
        return 0;
    }
}
