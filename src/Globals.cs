/*
 * Gives the assembly version and builds a licence record from three farm properties: stored keys,
 * installation time and used trial keys.
 */
using System;
using Microsoft.SharePoint.Administration;
using HarePoint.Licensing;

namespace HarePoint.KnowledgeBase
{
    internal static class Globals
    {
        public static Version Version
        {
            get { return typeof(Globals).Assembly.GetName().Version; }
        }

        public static LicenseInfo GetLicenseInfo()
        {
            // SPFarm.Local is read once, so all three properties come from the same farm object.
            var farm = SPFarm.Local;
            return new LicenseInfo(farm.GetProperty<string>("HarePointKnowledgeBaseKeys"),
                farm.GetProperty<DateTime>("HarePointKnowledgeBaseInstallTime"),
                farm.GetProperty<string>("HarePointKnowledgeBaseUsedTrialKeys"));
        }
    }
}
