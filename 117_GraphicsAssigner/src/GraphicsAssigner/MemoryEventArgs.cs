/*
 * Holds the master fader path for the project and clears it when the overview no longer maps it to
 * a shown path. DisconnectBitmap must be called first: it creates the nested path function and
 * subscribes to the "Overview" connection's change event. On each change, OnOverviewChanged looks
 * up the last displayed path and sends an empty path if the lookup returns -1. The nested function
 * accepts path events that are not from slave regularities and that differ from the current value,
 * and marks them as unsaved. It saves and loads that value through the project item interface.
 */
using System.Diagnostics;
using Project;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen.AssignerLib;
using PRIRORA.AssignerUtilLib;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Keeps the master fader path, stores it with the project and resets it when it can no longer be shown.
    /// </summary>
    public class MemoryEventArgs : Singleton<MemoryEventArgs>
    {
        /// <summary>
        /// Subscriber of the Overview's master fader path
        /// </summary>
        private LineProvider overview;

        /// <summary>
        /// Function holding the master fader path
        /// </summary>
        private MasterFaderPathFunction pathFunction;

        /// <summary>
        /// Constructor
        /// </summary>
        public MemoryEventArgs()
        {
        }

        /// <summary>
        /// Empty path sent when the stored path can no longer be shown
        /// </summary>
        private static readonly RegularityRegularValueEventArgs emptyPath = new RegularityRegularValueEventArgs(AssignerRegularity.Empty, 0);

        /// <summary>
        /// Connect the display to the function
        /// </summary>
        public void DisconnectBitmap()
        {
            // The function is created before the subscription below, so pathFunction is already
            // set whenever OnOverviewChanged runs.
            pathFunction = new MasterFaderPathFunction("MasterFaderPath");
            // The "Overview" connection must be a LineProvider. Otherwise the as-cast yields null
            // and the subscription on the next line throws a NullReferenceException.
            overview = Singleton<CommandManager>.Instance.FindConnection("Overview") as LineProvider;
            overview.propStoreSet += new ProcessHelper(this.OnOverviewChanged);
        }

        /// <summary>
        /// Resets the master fader path if it no longer maps to a displayed path
        /// </summary>
        private void OnOverviewChanged(int first, int second)
        {
            // This is whatever the function last sent to displays. A missing value or a non-path
            // value skips the check.
            RegularityRegularValueEventArgs regEvent = pathFunction.LastDisplayedValue as RegularityRegularValueEventArgs;
            if (regEvent == null || overview == null)
            {
                return;
            }

            // A result of -1 means the path no longer maps to a displayed entry; any other index
            // leaves the path unchanged. For example, if path 5 on the master regularity
            // disappears from the overview, the lookup returns -1 and the path is emptied.
            int regularIndex = overview.ReplaceDeployment(0, regEvent.Regular, regEvent.Regularity);
            if (regularIndex == -1)
            {
                // This bypasses Input, so the reset does not set the unsaved flag.
                pathFunction.SendToDisplays(emptyPath);
            }
        }

        #region MasterFaderPathFunction

        private sealed class MasterFaderPathFunction : AssignerFunction, IProjectItem
        {
            /// <summary>
            /// Message data format version
            /// </summary>
            private const int minorVersion = 1;

            /// <summary>
            /// File format version
            /// </summary>
            private const int majorVersion = 1;

            /// <summary>
            /// Set only by Input and cleared only by ClearUnsavedDataFlag; Load, Clear and the
            /// overview reset leave it unchanged.
            /// </summary>
            private bool hasUnsavedData;

            public MasterFaderPathFunction(string functionId)
                : base(functionId, AssignerRegularity.Master, 0, 0, DisplayAs.Empty, null, InputValidity.FromEventsNumberOnly, OutputValidity.NonZero, DisplayUnits.None, LedColourType.Green, true)
            {
                // The function registers as a project item only if a project client exists at
                // construction time; otherwise it is never saved or loaded.
                if (Singleton<TreeNodeManager>.Instance.Client != null)
                {
                    Singleton<TreeNodeManager>.Instance.Client.AddProjectItem(this);
                }
            }

            private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterFaderPath", true);

            /// <summary>
            /// The actual processing function
            /// </summary>
            /// <param name="e">Event to process and handle</param>
            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs re = e as RegularityRegularValueEventArgs;
                if (re == null)
                {
                    return;
                }

                // Re-sending the current path does nothing, so repeated identical events do not
                // mark the project as unsaved.
                if(re.Equals(LastDisplayedValue))
                {
                    return;
                }

                // Only master-side regularities are stored; slave paths are dropped before they
                // reach the displays.
                if (AssignerRegularityHelper.IsSlaveRegularity(re.Regularity))
                {
                    // can't process events from slave mixers.  Major = master mixer only.
                    return;
                }

                SendToDisplays(re);
                hasUnsavedData = true;
            }

            #region IProjectItem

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
                return majorVersion;
            }

            int IProjectItem.DataMinorVersion()
            {
                return minorVersion;
            }

            bool IProjectItem.UnsavedData()
            {
                return hasUnsavedData;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                hasUnsavedData = false;
            }

            void IProjectItem.Save(out byte[] data)
            {
                MasterFaderPathMemento memento = new MasterFaderPathMemento();
                // This is null when nothing path-like has been displayed. Load then stops at its
                // null-path check.
                memento.Path = LastDisplayedValue as RegularityRegularValueEventArgs;

                // The current unsaved flag is recorded in the memento together with the name, file
                // name and both versions.
                ProjectItemMemento mementoItem = new ProjectItemMemento(memento, ((IProjectItem)this).Name(), ((IProjectItem)this).FileName(), ((IProjectItem)this).DataMajorVersion(), ((IProjectItem)this).DataMinorVersion(), ((IProjectItem)this).UnsavedData());
                data = ((IProjectItem)this).SerializeData(mementoItem);
            }

            void IProjectItem.Load(byte[] data)
            {
                if (data == null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "No project data for project item {0}", ((IProjectItem)this).Name());
                    return;
                }

                ProjectItemMemento mementoItem = ((IProjectItem)this).DeserializeData(data);
                if (mementoItem == null || mementoItem.Memento == null)
                {
                    // Missing memento data is an error, unlike a null byte array, which Load
                    // treats as "no project data" and returns quietly.
                    throw new System.NullReferenceException("Memento is null.");
                }

                MasterFaderPathMemento memento = mementoItem.Memento as MasterFaderPathMemento;
                if (memento == null)
                {
                    throw new System.InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", mementoItem.Memento.GetType(), typeof(MasterFaderPathMemento)));
                }

                if (memento.Path == null)
                {
                    return;
                }

                // A loaded path skips Input, so the slave-regularity check and the unsaved flag
                // are not applied to it.
                SendToDisplays(memento.Path);
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            void IProjectItem.Clear()
            {
                // Clearing sends the same empty path used by the overview reset, again without
                // marking unsaved data.
                SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.Empty, 0));
            }

            byte[] IProjectItem.SerializeData(ProjectItemMemento memento)
            {
                Editor editor = new Editor();
                // Serialization and deserialization pass the same single known-type list, so a new
                // memento type would have to be added to both.
                return editor.AttachFile(memento, new System.Collections.Generic.List<System.Type>() { typeof(MasterFaderPathMemento) });
            }

            ProjectItemMemento IProjectItem.DeserializeData(byte[] data)
            {
                // Check the data version
                if (!((IProjectItem)this).CheckValidDataVersion(data))
                {
                    // A rejected version throws here, before any deserialization is tried.
                    throw new System.IO.InvalidDataException("Bad data version for " + ((IProjectItem)this).Name());
                }

                Editor editor = new Editor();
                return editor.ReduceSelection(data, new System.Collections.Generic.List<System.Type>() { typeof(MasterFaderPathMemento) });
            }

            bool IProjectItem.CheckValidDataVersion(byte[] data)
            {
                int dataVersion = ClientDataHeader.GetMajorVersion(data);
                // Data whose major version is at most the current one (1) is accepted, so data
                // with version 0 or 1 loads and data with version 2 is rejected.
                return dataVersion <= ((IProjectItem)this).DataMajorVersion();
            }

            #endregion IProjectItem
        }
        #endregion
    }
}
