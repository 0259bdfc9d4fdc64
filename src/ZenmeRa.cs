/*
 * Provides SharePoint helpers, a licensing page and a feature receiver that share settings through
 * the farm property bag. The extension methods store typed values on SPFarm and "True"/"False"
 * strings on SPWeb. The licensing page shows the version, trial and license status, then saves the
 * entered keys, install time and used trial keys as farm properties through SetProperty. The
 * feature receiver updates the global config on activation and records the version and install
 * time in the same property bag. On deactivation it retracts the config.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using HarePoint.KnowledgeBase;
using HarePoint.KnowledgeBase.Configuration;
using HarePoint.KnowledgeBase.Diagnostics;

namespace HarePoint.KnowledgeBase
{
    internal static class Extensions2
    {
        /// <summary>
        /// Returns true when IndexOf finds toCheck at any index under the given comparison. For
        /// example, "Alpha" with "PH" and OrdinalIgnoreCase gives index 2, so the result is true.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }

        public static void SetProperty<T>(this SPFarm farm, string propertyName, T propertyValue)
        {
            farm.Properties[propertyName] = propertyValue;
            // Each call persists the whole farm object, so saving three keys in cmdSave_Click runs
            // three separate updates.
            farm.Update();
        }

        public static T GetProperty<T>(this SPFarm farm, string propertyName)
        {
            // Yields default(T) when the key is missing or the stored value cannot be cast to T,
            // because the cast exception is swallowed. For Version this default is null, which
            // FeatureActivated checks.
            T returnValue = default (T);
            if (farm.Properties.ContainsKey(propertyName))
            {
                try
                {
                    returnValue = (T)farm.Properties[propertyName];
                }
                catch
                {
                    returnValue = default (T);
                }
            }

            return returnValue;
        }


        public static void SetBoolProperty(this SPWeb spWeb, string propertyName, bool propertyValue)
        {
            var oldUnsafeValue = spWeb.AllowUnsafeUpdates;

            // Unsafe updates are switched on only around the property write, then set back to
            // whatever the web had before.
            spWeb.AllowUnsafeUpdates = true;
            // Stores the value as "True" or "False", the text that Boolean.TryParse in
            // GetBoolProperty reads back.
            spWeb.Properties[propertyName] = propertyValue.ToString();
            spWeb.Properties.Update();

            spWeb.AllowUnsafeUpdates = oldUnsafeValue;
        }

        public static bool GetBoolProperty(this SPWeb spWeb, string propertyName)
        {
            var returnValue = false;
            // A missing key and an unparseable value both end as false.
            if (spWeb.Properties.ContainsKey(propertyName) && !Boolean.TryParse(spWeb.Properties[propertyName], out returnValue))
            {
                returnValue = false;
            }

            return returnValue;
        }
    }
}

namespace HarePoint.KnowledgeBase.Layouts.HarePointKnowledgeBase
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Microsoft.SharePoint.WebControls;

	public class Licensing : LayoutsPageBase
	{
	    /// <summary>
	    /// Redirecting here after a save forces a fresh GET, so the labels reload from the stored
	    /// farm properties.
	    /// </summary>
	    private const string PageUrl = "/_admin/HarePoint/KnowledgeBase/licensing.aspx";

		#region Generated Designer Code
		protected global::System.Web.UI.WebControls.Table Table1;
		protected global::System.Web.UI.WebControls.TableRow TableRow1;
		protected global::System.Web.UI.WebControls.TableCell TableCell1;
		protected global::System.Web.UI.UserControl InputFormSection1;
		protected global::System.Web.UI.UserControl InputFormControl1;
		protected global::System.Web.UI.WebControls.Label lblVersion;
		protected global::System.Web.UI.UserControl InputFormControl2;
		protected global::System.Web.UI.WebControls.Label lblTrialStatus;
		protected global::System.Web.UI.UserControl InputFormControl3;
		protected global::System.Web.UI.WebControls.Label lblLicenseStatus;
		protected global::System.Web.UI.WebControls.TextBox txtLicenseKeys;
		protected global::System.Web.UI.UserControl InputFormControl4;
		protected global::System.Web.UI.WebControls.Label lblChangesOfLicenses;
		protected global::System.Web.UI.WebControls.TableRow TableRow7;
		protected global::System.Web.UI.WebControls.TableCell TableCell7;
		protected global::System.Web.UI.UserControl ButtonSection1;
		protected global::System.Web.UI.WebControls.Button cmdSave;
		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
            // Controls fill only on first load; on postback the typed key text survives for
            // cmdSave_Click to read.
            if (!IsPostBack)
            {
                lblVersion.Text = "Version " + Globals.Version.ToString();
                ControlsInit(Globals.GetLicenseInfo());
            }
		}

		private void ControlsInit(HarePoint.Licensing.LicenseInfo licenseInfo)
		{
			lblTrialStatus.Text = "";
			lblLicenseStatus.Text = "";
			lblChangesOfLicenses.Text = "";

			// An unlicensed state shows only the expired message; the limited types show days
			// left, e.g. 1 gives "1 day left" and 3 gives "3 days left".
			if (!licenseInfo.Licensed)
			{
                lblTrialStatus.Text = "Trial version has expired.<br />";
			}
            else if (licenseInfo.LicenseType == HarePoint.Licensing.LicenseType.LimitedDuration || licenseInfo.LicenseType == HarePoint.Licensing.LicenseType.LimitedNumberOfServers)
			{
                lblTrialStatus.Text = String.Format("Trial version: {0} day{1} left.<br />", licenseInfo.TrialDaysLeft, 
											licenseInfo.TrialDaysLeft == 1 ? "" : "s");
			}

            int deployedServers = HarePoint.Licensing.LicenseInfo.DeployedServersCount;
            // The plural is added only above one, so 0 servers reads "0 server detected".
            lblLicenseStatus.Text += String.Format(
                "{0} server{1} detected where the programme has to be licensed.",deployedServers, deployedServers > 1 ? "s" : "");

		    // Keys are joined with "; ", the same separator used when they are saved.
		    txtLicenseKeys.Text = String.Join("; ", licenseInfo.Keys);
		}

		protected void cmdSave_Click(object sender, EventArgs e)
		{
            HarePoint.Licensing.LicenseInfo oldLicense = Globals.GetLicenseInfo();
            // Only the keys come from the textbox; the old install time and used trial keys carry
            // over, so editing keys does not restart the trial.
            HarePoint.Licensing.LicenseInfo newLicense = new HarePoint.Licensing.LicenseInfo(txtLicenseKeys.Text, oldLicense.InstallationTime, oldLicense.UsedTrialKeys);
            
            // The textbox is rewritten with the parsed keys before validation, so a rejected entry
            // still shows what was recognised.
            txtLicenseKeys.Text = String.Join("; ", newLicense.Keys);
            if (newLicense.LicenseType == HarePoint.Licensing.LicenseType.Invalid)
            {
                lblChangesOfLicenses.Text = "You cannot mix keys of different type.";
                return;
            }
            if (newLicense.LicenseType == HarePoint.Licensing.LicenseType.ServerLicencesNeeded || newLicense.LicenseType == HarePoint.Licensing.LicenseType.SPServerLicencesNeeded)
            {
                // Per-server license types need at least one key per deployed server; with 2 keys
                // and 3 servers the page asks for 3 keys and saves nothing.
                if (newLicense.Count < HarePoint.Licensing.LicenseInfo.DeployedServersCount)
                {
                    lblChangesOfLicenses.Text = String.Format("Too few license keys. You need at least {0} keys.", HarePoint.Licensing.LicenseInfo.DeployedServersCount);
                    return;
                }
            }

            oldLicense.Equals(newLicense);

            // Keys, install time and used trial keys are saved together, the values that
            // Globals.GetLicenseInfo presumably reads.
            SPFarm.Local.SetProperty("HarePointKnowledgeBaseKeys", String.Join("; ", newLicense.Keys));
            SPFarm.Local.SetProperty("HarePointKnowledgeBaseInstallTime", newLicense.InstallationTime);
            SPFarm.Local.SetProperty("HarePointKnowledgeBaseUsedTrialKeys", newLicense.UsedTrialKeys);
            Response.Redirect(PageUrl);
		}
	}
}

namespace ZenmeRa.Features.ZenmeRa
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("87751d74-b9bd-48c8-9553-44169d9fb229")]
    public class ZenmeRaEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                using (new SPMonitoredScope("[HKB] Global config installation"))
                {
                    // The global config is updated before any version bookkeeping, so a failure
                    // here stops activation before the farm properties change.
                    HKBGlobalConfig.Local.UpdateConfig();

                    var oldVersion = SPFarm.Local.GetProperty<Version>("HarePointKnowledgeBaseVersion");
                    
                    // A null or older stored version means a first install or an upgrade, so a new
                    // install time is recorded. Reactivating the same version keeps the existing
                    // time.
                    if (oldVersion == null || oldVersion < Globals.Version)
                    {
                        SPFarm.Local.SetProperty("HarePointKnowledgeBaseInstallTime", DateTime.Now);
                    }
                    SPFarm.Local.SetProperty("HarePointKnowledgeBaseVersion",Globals.Version);
                    
                }
            }
            catch (Exception ex)
            {
                HKBLog.WriteException(ex, "Unable to update global config");
                // Rethrowing after logging makes the activation itself fail.
                throw;
            }
           
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                using (new SPMonitoredScope("[HKB] Global config uninstallation"))
                {
                    HKBGlobalConfig.Retract();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged but not rethrown, so deactivation finishes even if retraction
                // fails.
                HKBLog.WriteException(ex, "Unable to remove global config");
            }
        }
    }
}
