/*
 * Keeps a single serializable configuration object in one farm property. Local reads that
 * property, or gives a new default object when the read gives null. UpdateConfig writes this
 * instance back, and Retract deletes the property.
 */
using System;
using Microsoft.SharePoint.Administration;

namespace HarePoint.KnowledgeBase.Configuration
{
    // The solution's farm-wide configuration, stored as a farm property.
    [Serializable]
    public class HKBGlobalConfig
    {
        private const string PropertyName = "HarePointKnowledgeBaseGlobalConfig";

        public static HKBGlobalConfig Local
        {
            get { return SPFarm.Local.GetProperty<HKBGlobalConfig>(PropertyName) ?? new HKBGlobalConfig(); }
        }

        public void UpdateConfig()
        {
            SPFarm.Local.SetProperty(PropertyName, this);
        }

        public static void Retract()
        {
            var farm = SPFarm.Local;
            farm.Properties.Remove(PropertyName);
            // Update saves the removal; without it only the in-memory farm object changes.
            farm.Update();
        }
    }
}
