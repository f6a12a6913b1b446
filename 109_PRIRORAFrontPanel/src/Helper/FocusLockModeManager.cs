/*
 * Keeps one persisted on/off focus-lock flag, registers it with the project client as a project
 * item, and sends the matching LED value to the displays whenever the flag is set. The constructor
 * builds the nested project item around a FocusLockModeAssignerFunction that gets a reference to
 * this manager. It then adds the item with DataContractLz4 serialization and lists
 * FocusLockModeMemento as the type for that serialization. ToggleMode and project loads both
 * change the flag through SetMode. SetMode stores the value, marks the data unsaved and pushes On
 * or Off to the displays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.FrontPanel.AssignerFunctions;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Helper
{
    public class FocusLockModeManager
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(nameof(FocusLockModeManager), SourceLevels.Information);

        /// <summary>
        /// Stays null when the constructor finds no project client, because registration is then
        /// skipped and only an error is traced.
        /// </summary>
        private readonly FocusLockModeProjectItem m_projectItem;
        
        public FocusLockModeManager()
        {
            if (Singleton<ProjectLib.Project>.Instance.Client != null)
            {
                // The item has to exist before AddProjectItem, and its assigner function gets this
                // manager so it can refer back to it.
                m_projectItem = new FocusLockModeProjectItem(new FocusLockModeAssignerFunction(this));
                Singleton<ProjectLib.Project>.Instance.Client.AddProjectItem(m_projectItem,
                    NetworkTypes.MementoSerializationScheme.DataContractLz4, false);
                // Lists FocusLockModeMemento as the type used for this item's DataContractLz4
                // serialization, which is the memento type Save produces and Load expects.
                Singleton<ProjectLib.Project>.Instance.Client.AddDataContractLz4Serialization(
                    m_projectItem, new List<Type> {typeof (FocusLockModeMemento)});
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "No valid Project Client to register with!");
            }
        }

        public void ToggleMode()
        {
            // The message names the state the flag will have after the toggle, so a flag that is
            // currently linked logs "off.".
            s_trace.TraceEvent(TraceEventType.Information, 0, "User requested toggling focus lock mode to " +
                ((m_projectItem.IsControlTileLinked) ? "off." : "on."));
            m_projectItem.SetMode(!m_projectItem.IsControlTileLinked);
        }

        private class FocusLockModeProjectItem : NetworkTypes.IProjectItem
        {
            /// <summary>
            /// Both values are reported through DataMajorVersion and DataMinorVersion and stamped
            /// into each saved memento, and CheckValidDataVersion compares incoming data against
            /// the major value.
            /// </summary>
            private const int CurrentIProjectItemMajorVersion = 1;
            private const int CurrentIProjectItemMinorVersion = 1;

            /// <summary>
            /// Set by every SetMode call, including the one made from Load, and cleared only
            /// through ClearUnsavedDataFlag.
            /// </summary>
            private bool m_unsavedData;
            private bool m_isControlTileLinked;
            private readonly FocusLockModeAssignerFunction m_focusLockModeFn;

            public FocusLockModeProjectItem(FocusLockModeAssignerFunction assignerFunc)
            {
                m_focusLockModeFn = assignerFunc;
            }

            public bool IsControlTileLinked
            {
                get { return m_isControlTileLinked; }
            }

            /// <summary>
            /// The parameter is stored as the linked flag, and the LED value is sent even when the
            /// flag does not change.
            /// </summary>
            public void SetMode(bool isControlTileLocked)
            {
                m_isControlTileLinked = isControlTileLocked;
                m_unsavedData = true;
                m_focusLockModeFn.SendToDisplays(m_isControlTileLinked ? NetworkTypes.LedValueEventArgs.On : NetworkTypes.LedValueEventArgs.Off);
            }

            string NetworkTypes.IProjectItem.Name()
            {
                return "FocusLockMode";
            }

            string NetworkTypes.IProjectItem.FileName()
            {
                // The file name is the item name, "FocusLockMode", which is also the entry used in
                // FrontPanelProjectClientInit.LoadOrderList.
                return ((NetworkTypes.IProjectItem)this).Name();
            }

            int NetworkTypes.IProjectItem.DataMajorVersion()
            {
                return CurrentIProjectItemMajorVersion;
            }

            int NetworkTypes.IProjectItem.DataMinorVersion()
            {
                return CurrentIProjectItemMinorVersion;
            }

            bool NetworkTypes.IProjectItem.UnsavedData()
            {
                return m_unsavedData;
            }

            void NetworkTypes.IProjectItem.ClearUnsavedDataFlag()
            {
                m_unsavedData = false;
            }

            void NetworkTypes.IProjectItem.Save(out NetworkTypes.ProjectItemMemento itemMemento)
            {
                // Takes a snapshot of the flag and copies the current unsaved state into the
                // wrapper, but does not clear that state itself.
                var memento = new FocusLockModeMemento { IsControlTileLinked = m_isControlTileLinked };
                NetworkTypes.IProjectItem itemInterface = this;
                itemMemento = new NetworkTypes.ProjectItemMemento(memento, itemInterface.Name(), itemInterface.FileName(),
                    itemInterface.DataMajorVersion(), itemInterface.DataMinorVersion(), itemInterface.UnsavedData());
            }

            void NetworkTypes.IProjectItem.Load(NetworkTypes.ProjectItemMemento itemMemento)
            {
                // A missing wrapper only logs a warning and leaves the current mode untouched,
                // while a missing inner memento or one of the wrong type throws.
                if (itemMemento == null)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", ((NetworkTypes.IProjectItem)this).Name());
                    return;
                }

                if (itemMemento.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }

                var tempMemento = itemMemento.Memento as FocusLockModeMemento;
                if (tempMemento == null)
                {
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(FocusLockModeMemento)));
                }

                // Going through SetMode means a loaded project also marks the data unsaved and
                // pushes the loaded state to the displays.
                SetMode(tempMemento.IsControlTileLinked);
            }

            /// <summary>
            /// This item keeps no load, clear or shutdown work of its own, so these lifecycle hooks
            /// do nothing.
            /// </summary>
            void NetworkTypes.IProjectItem.WaitForLoadCompletion()
            {
            }

            void NetworkTypes.IProjectItem.Clear()
            {
            }

            void NetworkTypes.IProjectItem.SafeShutdown()
            {
            }

            void NetworkTypes.IProjectItem.WaitForSafeShutdownCompletion()
            {
            }

            bool NetworkTypes.IProjectItem.CheckValidDataVersion(int dataMajorVer)
            {
                // Accepts any major version up to the current one, so data at version 0 or 1
                // passes and version 2 is rejected, and the minor version is not checked.
                return dataMajorVer <= ((NetworkTypes.IProjectItem) this).DataMajorVersion();
            }
        }
    }
}
