/*
 * Holds the master fader path as a saved assigner function and resets it when the overview stops
 * holding it. Nothing is set up until JoinTreeNodeAndTestStream runs: it creates the nested path
 * function, looks up "Overview" from LineProviderRegistryTree and subscribes OverviewChanged to
 * its categoryEnabled event. The nested function displays accepted path inputs and marks itself
 * unsaved, and its Save and Load move the last displayed path through a memento. On each overview
 * change the last displayed path is checked against the overview and replaced by MasterInvalid
 * when the lookup returns -1.
 */
namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using Project;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Source of master fader path, and also stores the value.
    /// </summary>
    public class ConnectionProviderRegistryTree : Singleton<ConnectionProviderRegistryTree>
    {
        /// <summary>This master fader's overview.</summary>
        private LineStreamRegistryTree overview;

        /// <summary>This master fader's path function.</summary>
        private MasterFaderPathFunction masterFaderPath;

        public ConnectionProviderRegistryTree()
        {
        }

        /// <summary>
        /// One shared MasterInvalid path with regular 0, sent whenever the overview no longer holds
        /// the displayed path.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs invalidPath = new RegularityRegularValueEventArgs(AssignerRegularity.MasterInvalid, 0);
        /// <summary>
        /// Until this runs, masterFaderPath and overview are null; calling it again creates another
        /// path function and adds a second subscription.
        /// </summary>
        public void JoinTreeNodeAndTestStream()
        {
            this.masterFaderPath = new MasterFaderPathFunction("MasterFaderPath");
            this.overview = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream("Overview") as LineStreamRegistryTree;
            this.overview.categoryEnabled += this.OverviewChanged;
        }

        /// <summary>
        /// Clears the master fader path if the overview no longer holds it.
        /// </summary>
        /// <param name="first">Not used.</param>
        /// <param name="second">Not used.</param>
        private void OverviewChanged(int first, int second)
        {
            // ignore the given parameters, as they are per fader and not per button.
            RegularityRegularValueEventArgs level = (this.masterFaderPath.LastDisplayedValue as RegularityRegularValueEventArgs);
            // Nothing is checked until a path value has been displayed; a last displayed value of
            // any other type also gives null through the as cast.
            if (level == null || this.overview == null)
            {
                return;
            }

            // The overview is queried at index 0 with the displayed path's regular and regularity;
            // only a result of -1 replaces the path.
            if (this.overview.DetachBuilder(0, level.Regular, level.Regularity) == -1)
            {
                this.masterFaderPath.SendToDisplays(ConnectionProviderRegistryTree.invalidPath);
            }
        }

        private sealed class MasterFaderPathFunction : AssignerFunction, IProjectItem
        {
            private const int MajorVersion = 1;
            private const int MinorVersion = 1;
            private bool unsavedData;

            /// <summary>
            /// Starts as MasterUnassigned with value 0 and no display value.
            /// </summary>
            public MasterFaderPathFunction(string name) : base(
                name,
                AssignerRegularity.MasterUnassigned,
                0,
                0,
                DisplayAs.MasterFader,
                null,
                InputValidity.Zero,
                OutputValidity.Zero,
                DisplayUnits.Decibels,
                LedColourType.Yellow)
            {
                // Registration for XML memento and LZ4 data contract serialization happens only
                // when a client exists at construction time; otherwise the project never sees this
                // item.
                if (Singleton<NodeRegistryTree>.Instance.Client != null)
                {
                    Singleton<NodeRegistryTree>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.XmlSerializer);
                    Singleton<NodeRegistryTree>.Instance.Client.AddDataContractLz4Serialization(this, new List<System.Type>() { typeof(MasterFaderPathMemento) });
                }
            }

            /// <summary>Trace Source for debug or performance options</summary>
            private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterFaderPath", true);

            /// <summary>
            /// Inputs pass three filters in order: non-path values, values equal to the one already
            /// displayed (which stops echoes from looping), and slave regularities are dropped.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs value = (e as RegularityRegularValueEventArgs);

                if (value == null)
                {
                    return;
                }

                // Don't get into a feedback loop: ignore redundant values
                if (value.Equals(this.LastDisplayedValue))
                {
                    return;
                }

                // Not interested unless we're the authority for our own value.
                if (AssignerRegularityHelper.IsSlaveRegularity(value.Regularity))
                {
                    return;
                }

                this.SendToDisplays(value);
                // Only direct input sets this flag; Load and Clear send to displays without
                // touching it.
                this.unsavedData = true;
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
                return MasterFaderPathFunction.MajorVersion;
            }

            int IProjectItem.DataMinorVersion()
            {
                return MasterFaderPathFunction.MinorVersion;
            }

            bool IProjectItem.UnsavedData()
            {
                return this.unsavedData;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                this.unsavedData = false;
            }

            /// <summary>
            /// Path is null when nothing of the path type has been displayed yet, and Load then
            /// keeps the current path.
            /// </summary>
            void IProjectItem.Save(out ProjectItemMemento itemMemento)
            {
                MasterFaderPathMemento memento = new MasterFaderPathMemento()
                {
                    Path = this.LastDisplayedValue as RegularityRegularValueEventArgs
                };
                IProjectItem me = this;
                itemMemento = new ProjectItemMemento(memento, me.Name(), me.FileName(), me.DataMajorVersion(), me.DataMinorVersion(), me.UnsavedData());
            }

            void IProjectItem.Load(ProjectItemMemento itemMemento)
            {
                // A missing memento throws, whereas a memento with a null Path is accepted and
                // changes nothing.
                if (itemMemento == null || itemMemento.Memento == null)
                {
                    throw new System.NullReferenceException("Memento is null.");
                }

                MasterFaderPathMemento memento = itemMemento.Memento as MasterFaderPathMemento;
                if (memento == null)
                {
                    throw new System.InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(MasterFaderPathMemento)));
                }

                if (memento.Path == null)
                {
                    return;
                }

                // Load sends straight to displays and skips Input's filters, so a stored
                // slave-regularity path is still shown.
                this.SendToDisplays(memento.Path);
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            void IProjectItem.Clear()
            {
                this.SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.MasterInvalid, 0));
            }

            void IProjectItem.SafeShutdown()
            {
            }

            bool IProjectItem.CheckValidDataVersion(int version)
            {
                // Only the major version is compared and the minor is ignored: saved versions 0
                // and 1 pass, while 2 is rejected.
                return version <= ((IProjectItem)this).DataMajorVersion();
            }
            #endregion IProjectItem
        }
    }
}
