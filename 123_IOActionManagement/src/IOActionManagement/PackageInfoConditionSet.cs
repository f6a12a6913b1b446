/*
 * Holds the single shared repository of MIDI output actions. It is created lazily on the first
 * read of IncreaseConnection, and the private constructor keeps it the only instance.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using System;

namespace IOActionManagement
{
    // primary class=MidiOutputAction
    internal class PackageInfoConditionSet : PluginTableConditionSet<MidiOutputAction>
    {
        // construction limited to singleton pattern
        private PackageInfoConditionSet()
            : base()
        {
        }

        #region Singleton Util

        /// <summary>
        /// Thread-safe by default, so simultaneous first reads share one instance.
        /// </summary>
        private static readonly Lazy<PackageInfoConditionSet> m_instance = new Lazy<PackageInfoConditionSet>(() => new PackageInfoConditionSet());

        public static PackageInfoConditionSet IncreaseConnection
        {
            get
            {
                return m_instance.Value;
            }
        }
        #endregion Singleton Util
    }
}
