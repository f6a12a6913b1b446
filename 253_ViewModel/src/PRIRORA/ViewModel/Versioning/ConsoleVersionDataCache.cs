using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// Base class used for maintaining up to date version information for PRIRORA components (regardless of console type).
    /// Console types inherit from this base class and overload the substance of the m_uniqueComponentVersions dictionary.
    /// </summary>
    public abstract class ConsoleVersionDataCache : VersionDataCache
    {
        #region Fields

        /// <summary>
        /// One lock object per cache instance, shared with derived classes through Lock.
        /// </summary>
        private readonly object m_lock = new object();

        private static readonly SeverityTraceSource s_log = new GuiSeverityTraceSource("ConsoleVersionDataCache", System.Diagnostics.SourceLevels.Information);
        #endregion

        #region Properties

        /// <summary>
        /// Used for synchronization during changes.
        /// </summary>
        protected object Lock
        {
            get
            {
                return m_lock;
            }
        }
        /// <summary>
        /// Populated with the component / recorded version data to share with the VersionGui.
        /// </summary>
        protected abstract Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions { get; }
        #endregion

        #region Constructors

        protected ConsoleVersionDataCache() { }
        #endregion

        #region Methods

        /// <summary>
        /// OnDataChanged is raised only when the incoming set differs from the cached one, so
        /// repeated identical reports do not refresh the UI.
        /// </summary>
        public void ProcessReceivedVersions(VersionedComponent component, List<VersionData> versions)
        {
            if (AddOrUpdateVersion(component, versions))
            {
                OnDataChanged();
            }
        }

        /// <summary>
        /// Checks if a version has already been added to the dictionary, and if the cached values are the same as
        /// the incoming set.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="versions"></param>
        /// <returns>TRUE if changes were made to the data (or, to put it another way, data HAS changed and UI needs
        /// to be updated).</returns>
        private bool AddOrUpdateVersion(VersionedComponent component, List<VersionData> versions)
        {
            // Checked outside the lock; this is sound only because derived classes never add or
            // remove keys after construction.
            if (!UniqueComponentVersions.ContainsKey(component))
            {
                throw new ArgumentException("Unregistered VersionedComponent", "component");
            }
            
            // The compare and the replace are done under one lock, so two reports for the same
            // component cannot both see the old list and both notify.
            lock (Lock)
            {
                // if we've already recorded this c-v combo then there is no need to update the UI
                if (CollectionsAreEquivalent(UniqueComponentVersions[component], versions))
                {
                    return false;
                }
                {
                    // Logs each entry as "{Name: CurrentVersion}", e.g. "{Tile: 1.2} {Kvm: 3.0} ".
                    s_log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} Version Data: {1}", component,versions.Aggregate("", (s, data) => s + "{" + data.Name + ": " + data.CurrentVersion + "} "));
                    // Stores the caller's list itself, so the caller must not change it afterwards
                    // without reporting it again.
                    UniqueComponentVersions[component] = versions;
                }
            }
            return true;
        }
        #endregion
    }
}
