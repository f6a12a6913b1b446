/*
 * Keeps a master fader path value and, whenever the overview list reports a change, tries to show
 * that path in the list. GenerateNode must run first: it creates the pass-through
 * MasterFaderPathFunction and subscribes to the overview list. The nested function forwards new
 * master path values to its displays and flags them as unsaved. As a project item it saves and
 * restores the last displayed path. If the overview cannot show the current path (ShowDockingPane
 * returns -1), the handler resets the function to the empty path, which then becomes what a later
 * save stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.GraphicsAssignerLib;
using Project;

namespace GraphicsAssigner
{
    /// <summary>
    /// Grandmaster sends path number to MasterFaderPath.
    /// MasterFaderPath sends path number to PathDataViewer.
    /// </summary>
    public class AssistantInfo : Singleton<AssistantInfo>
    {
        #region "Fields"

        /// <summary>
        /// Overview list obtained in GenerateNode; OnOverviewChanged does nothing while it is null.
        /// </summary>
        TextFileList overview;
        /// <summary>
        /// Holds the current master path through its LastDisplayedValue and is also the registered
        /// project item.
        /// </summary>
        MasterFaderPathFunction masterFaderPath;
        #endregion

        #region "Methods"
        /// <summary>
        /// Shared empty path (regularity None, regular 0) sent when the overview cannot show the
        /// current path.
        /// </summary>
        static readonly RegularityRegularValueEventArgs NoPath = new RegularityRegularValueEventArgs(AssignerRegularity.None, 0);
        /// <summary>
        /// FreeEmulator must yield a TextFileList here, because the `as` cast gives null otherwise
        /// and the event subscription on the next lines would then throw.
        /// </summary>
        public void GenerateNode()
        {
            masterFaderPath = new MasterFaderPathFunction("MasterFaderPath");
            overview = Singleton<ActivatorLoader>.Instance.FreeEmulator("Overview") as TextFileList;
            overview.previousUserData += OnOverviewChanged;
        }

        /// <summary>
        /// The two event arguments are ignored; only the function's last displayed path is used.
        /// </summary>
        void OnOverviewChanged(int first, int second)
        {
            // The value is null until a path has been displayed, so early overview changes are
            // skipped.
            RegularityRegularValueEventArgs path = masterFaderPath.LastDisplayedValue as RegularityRegularValueEventArgs;
            if (null == path || null == overview)
            {
                return;
            }
            if (-1 == overview.ShowDockingPane(0, path.Regular, path.Regularity))
            {
                masterFaderPath.SendToDisplays(NoPath);
            }
        }

        #region MasterFaderPathFunction class

        /// <summary>
        /// Pass-through function that also persists its last displayed path as a project item under
        /// the name "MasterFaderPath".
        /// </summary>
        sealed class MasterFaderPathFunction : AssignerFunction, IProjectItem
        {
            static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("MasterFaderPath", true);
            const int DataMajorVersionNumber = 1; // Client data major version number

            const int DataMinorVersionNumber = 1; // Client data minor version number
            /// <summary>
            /// Set by Input when a new path is forwarded; cleared only through
            /// ClearUnsavedDataFlag, and Load and Clear leave it unchanged.
            /// </summary>
            bool unsavedData;

            public MasterFaderPathFunction(string functionId)
                : base(functionId, AssignerRegularity.MasterFader, 0, 0, DisplayAs.Path, null, InputValidity.Short, OutputValidity.Short, DisplayUnits.Count, LedColourType.None, true)
            {
                // Registration happens only if a client already exists when the function is built;
                // otherwise the path is never saved or loaded.
                if (Singleton<ClientResolver>.Instance.Client != null)
                {
                    Singleton<ClientResolver>.Instance.Client.AddProjectItem(this);
                }
            }
        
            /// <summary>
            /// Pass the input straight through to the output
            /// </summary>
            /// <param name="e">Object containing path data to read</param>
            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs pathData = e as RegularityRegularValueEventArgs;
                if (pathData == null)
                {
                    return;
                }
                // Dropping a repeat of the current path avoids a redundant display update and a
                // spurious unsaved flag.
                if (pathData.Equals(LastDisplayedValue))
                {
                    return;
                }
                // Paths with a slave regularity are ignored, so they neither replace the current
                // path nor mark data unsaved.
                if (pathData.Regularity.IsSlaveRegularity())
                {
                    return;
                }
                SendToDisplays(pathData); // pass the data straight through
                unsavedData = true;
            }

            #region IProjectItem Members

            string IProjectItem.Name()
            {
                return "MasterFaderPath";
            }

            string IProjectItem.FileName()
            {
                return ((IProjectItem)this).Name();
            }

            int IProjectItem.DataMajorVersion()
            {
                return DataMajorVersionNumber;
            }

            int IProjectItem.DataMinorVersion()
            {
                return DataMinorVersionNumber;
            }

            bool IProjectItem.UnsavedData()
            {
                return unsavedData;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                unsavedData = false;
            }

            void IProjectItem.Save(out byte[] data)
            {
                IProjectItem me = this;
                // The memento records the unsaved flag as it stands at save time, together with
                // the name and the version numbers.
                data = me.SerializeData(new ProjectItemMemento(new MasterFaderPathMemento{Path = LastDisplayedValue as RegularityRegularValueEventArgs},
                                                me.Name(),
                                                me.FileName(),
                                                me.DataMajorVersion(),
                                                me.DataMinorVersion(),
                                                me.UnsavedData()));
            }

            /// <summary>
            /// Restoring only resends the saved path to the displays and does not set the unsaved
            /// flag.
            /// </summary>
            void IProjectItem.Load(byte[] data)
            {
                if (null == data)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", ((IProjectItem)this).Name());
                    return;
                }

                ProjectItemMemento projectItemMemento = ((IProjectItem)this).DeserializeData(data);
                // A deserialised item without a memento is treated as an error, unlike null input
                // data, which only logs a warning.
                if ((null == projectItemMemento) || (null == projectItemMemento.Memento))
                {
                    throw new NullReferenceException("Memento is null.");
                }

                MasterFaderPathMemento memento = projectItemMemento.Memento as MasterFaderPathMemento;
                if (null == memento)
                {
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", projectItemMemento.Memento.GetType(), typeof(MasterFaderPathMemento)));
                }
                // A saved null path leaves the current display as it is.
                if (memento.Path == null)
                {
                    return;
                }
                SendToDisplays(memento.Path);
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            /// <summary>
            /// Resets the display to the empty path without touching the unsaved flag.
            /// </summary>
            void IProjectItem.Clear()
            {
                SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.None, 0));
            }

            byte[] IProjectItem.SerializeData(ProjectItemMemento memento)
            {
                return new DatabaseSet().RebuildNode(memento,
                    new List<Type> { typeof(MasterFaderPathMemento) });
            }

            ProjectItemMemento IProjectItem.DeserializeData(byte[] data)
            {
                // The version check runs before deserialising, so data from a newer major version
                // raises InvalidDataException.
                if (!((IProjectItem)this).CheckValidDataVersion(data))
                {
                    throw new InvalidDataException("Bad data version for " + ((IProjectItem)this).Name());
                }
                return new DatabaseSet().DetachMenu(data,
                    new List<Type> { typeof(MasterFaderPathMemento) });
            }

            bool IProjectItem.CheckValidDataVersion(byte[] data)
            {
                int majorVersion = ClientDataHeader.GetMajorVersion(data);

                // Only the major version is compared. For example, data with major version 2 fails
                // against 1, while 1.5 or 0.x pass.
                return (majorVersion <= ((IProjectItem)this).DataMajorVersion());
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
