/*
 * Persists a monitor mode flag as a project item and, when a loaded project has the flag set,
 * reapplies the screen query mode to the query manager. The constructor registers the instance
 * with the project client, if there is one, using LZ4-compressed data contract serialization with
 * MonitorModeMemento as a known type. Load and Save drive two flags: a load with the mode set
 * marks the data unsaved and blocks the next clear, and Save lifts that block again.
 */
using System;
using System.Collections.Generic;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Helper
{
    #region MonitorModeManager class

    public class MonitorModeManager : IProjectItem
    {
        #region private constants

        private const int CurrentIProjectItemMajorVersion = 1;
        private const int CurrentIProjectItemMinorVersion = 1;

        #endregion

        #region trace source

        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MonitorModeManager");

        #endregion

        #region public methods

        public MonitorModeManager()
        {
            var client = Singleton<ProjectLib.Project>.Instance.Client;
            if (client != null)
            {
                client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4);
                client.AddDataContractLz4Serialization(this, new List<Type>() { typeof(MonitorModeMemento) });
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Updates the query with the restored screen query mode setting.
        /// </summary>
        private void UpdateQueryModeSettings()
        {
            Singleton<QueryManager>.Instance.SetQueryFromScreenQueryMode();
        }


        #endregion

        #region IProjectItem implementation
        string IProjectItem.Name()
        {
            return "MonitorMode";
        }

        string IProjectItem.FileName()
        {
            // The file name is the item name, so both are "MonitorMode".
            return ((IProjectItem)this).Name();
        }

        int IProjectItem.DataMajorVersion()
        {
            return CurrentIProjectItemMajorVersion;
        }

        int IProjectItem.DataMinorVersion()
        {
            return CurrentIProjectItemMinorVersion;
        }

        private bool m_unsavedData = false;
        bool IProjectItem.UnsavedData()
        {
            return m_unsavedData;
        }

        private bool m_ignoreClear;
        void IProjectItem.ClearUnsavedDataFlag()
        {
            // While m_ignoreClear is set, a clear request leaves m_unsavedData true, so changes
            // that came from a loaded file stay marked unsaved.
            if (!m_ignoreClear)
            {
                m_unsavedData = false;
            }
        }

        void IProjectItem.Save(out ProjectItemMemento itemMemento)
        {
            // Saving lifts the clear block, so after this save the next ClearUnsavedDataFlag call
            // does reset the unsaved flag.
            m_ignoreClear = false;
            // members used for initialization
            NetworkTypes.MonitorModeMemento projectMemento = new MonitorModeMemento()
            {
                MonitorMode = false,
            };

            // Create the client project item and the memento
            IProjectItem projectItem = this;
            // The memento records the unsaved flag as it stands at save time.
            itemMemento = new ProjectItemMemento(projectMemento, projectItem.Name(), projectItem.FileName(),
                projectItem.DataMajorVersion(), projectItem.DataMinorVersion(), projectItem.UnsavedData());
        }
        void IProjectItem.Load(ProjectItemMemento itemMemento)
        {
            var projectMemento = itemMemento.Memento;
            // A missing memento and a memento of another type are both rejected with exceptions
            // rather than ignored.
            if (projectMemento == null) { throw new NullReferenceException("Memento is null."); }

            // No empty project memento is expected
            MonitorModeMemento monitorModeItemMemento = projectMemento as MonitorModeMemento;
            if (monitorModeItemMemento == null)
            { throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", projectMemento.GetType(), typeof(MonitorModeMemento))); }

            // A memento with the mode off changes nothing: the flags and the query stay as they
            // were.
            if (monitorModeItemMemento.MonitorMode)
            {
                UpdateQueryModeSettings();
                // ignore upcomming clear and invalidate file to remember that changes were loaded from file
                m_ignoreClear = true;
                m_unsavedData = true;
            }
        }

        void IProjectItem.WaitForLoadCompletion()
        {
        }

        void IProjectItem.Clear()
        {
            
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            // Any major version up to the current one is accepted. With the current value 1,
            // versions 0 and 1 pass and version 2 fails.
            return majorVersion <= ((IProjectItem)this).DataMajorVersion();
        }
        #endregion
    }

    #endregion
}
