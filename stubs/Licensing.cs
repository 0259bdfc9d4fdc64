// Stand-in for the licensing library: it knows no key format and accepts no key.
using System;
using Microsoft.SharePoint.Administration;

namespace HarePoint.Licensing
{
    public enum LicenseType
    {
        Invalid,
        LimitedDuration,
        LimitedNumberOfServers,
        ServerLicencesNeeded,
        SPServerLicencesNeeded
    }

    public class LicenseInfo
    {
        public LicenseInfo(string keys, DateTime installationTime, string usedTrialKeys)
        {
            Keys = (keys ?? "").Split(new[] { ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            InstallationTime = installationTime;
            UsedTrialKeys = usedTrialKeys;
        }

        public string[] Keys { get; }
        public int Count => Keys.Length;
        public DateTime InstallationTime { get; }
        public string UsedTrialKeys { get; }
        public LicenseType LicenseType => Count == 0 ? LicenseType.LimitedDuration : LicenseType.Invalid;
        public bool Licensed => LicenseType == LicenseType.LimitedDuration && TrialDaysLeft > 0;

        // A 30-day trial from the installation time.
        public int TrialDaysLeft => Math.Max(0, (int)Math.Ceiling((InstallationTime.AddDays(30) - DateTime.Now).TotalDays));

        public static int DeployedServersCount => SPFarm.Local.Servers.Count;
    }
}
