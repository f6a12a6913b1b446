/*
 * Holds the path of the fader being edited in the Overview layer, as a regularity and regular
 * pair. A private display-only assigner function stores the path, and other functions write into
 * it. The singleton watches the Overview layer and resets the path to a NotSet value when that
 * regular no longer appears there. The same nested function registers as a project item, so the
 * path is saved with the project and restored on load. Initialise must run before any of this is
 * wired up.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Singleton that acts as a relay for the path of the fader currently being edited in the Overview Layer.
    /// </summary>
    public class FocusFaderPath : Singleton<FocusFaderPath>
    {
        /// <summary>
        /// Value meaning "no fader": NotSet regularity with regular 0, sent on reset and on project
        /// clear.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs NoPath = new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

        private OverviewLayer m_overviewLayer; 

        /// <summary>
        /// Created in Initialise; its last displayed value is the single store of the current path.
        /// </summary>
        private BookmarkDriveConverter m_data;

        /// <summary>
        /// Builds the Function that carries the bookmark inside its internal value.
        /// Hooks the function up to the Overview Layout, so when the user changes modes,
        /// the function will have the NoPath value if the selected fader is no longer displayed. 
        /// </summary>
        public void Initialise()
        {
            m_data = new BookmarkDriveConverter("FocusFaderPath");
            m_overviewLayer = LayerManager.Instance.GetLayer("Overview") as OverviewLayer;
            m_overviewLayer.OnLayerChanged += HandleLayerChanged;
        }

        private void HandleLayerChanged(int change, int subChange)
        {
            RegularityRegularValueEventArgs path = m_data.LastDisplayedValue as RegularityRegularValueEventArgs;
            // Nothing is checked before a path has been set, or when the Overview layer is not
            // available.
            if (path == null || m_overviewLayer == null) return;
            // IndexOfRegular returns -1 when the regular is absent. Example: if the path names
            // regular 5 and a mode change leaves regular 5 out of the layer, the path is reset to
            // NoPath.
            if (m_overviewLayer.IndexOfRegular(0, path.Regular, path.Regularity) == -1)
            {
                m_data.SendToDisplays(NoPath);
            }
        }

        /// <summary>
        /// Display-only function that stores the path and persists it through the project-item
        /// interface; only Input sets m_unsavedData.
        /// </summary>
        private sealed class BookmarkDriveConverter : AssignerFunction, IProjectItem
        {
            private const int PersistVersion = 1;
            private const int PersistMinorVersion = 1;

            private static readonly SeverityTraceSource Severity = new SeverityTraceSource("FocusFaderPath");

            private bool m_unsavedData;

            public BookmarkDriveConverter(string name)
                : base(name,
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsRegularityAndRegular,
                null,
                // Only display values from this function
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true)
            {
                // Registration is skipped when there is no project client; the path still works
                // then, but it is never saved or loaded.
                if (Project.Instance.Client != null)
                {
                    Project.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4);
                    Project.Instance.Client.AddDataContractLz4Serialization(this, new System.Collections.Generic.List<System.Type> { typeof(FocusFaderPathMemento) });
                }
            }

            protected override void Input(ValueEventArgs e)
            {
                // Values of other types are ignored.
                var input = e as RegularityRegularValueEventArgs;
                if (input == null)
                    return;

                // Equals Check, because value change may not occur (if we send same url twice) and would not trigger UnsavedChanges
                if (input.Equals(LastDisplayedValue))
                    return;

                // Paths with a slave regularity are rejected and leave the current path unchanged.
                if (AssignerRegularityHelper.IsSlaveRegularity(input.Regularity))
                    return;

                SendToDisplays(input);
                // Only this line sets the unsaved flag, so Load and Clear do not mark the project
                // as changed.
                m_unsavedData = true;
            }

            string IProjectItem.Name()
            {
                return "FocusFaderPath";
            }

            string IProjectItem.FileName()
            {
                return ((IProjectItem)this).Name();
            }

            int IProjectItem.DataMajorVersion()
            {
                return PersistVersion;
            }

            int IProjectItem.DataMinorVersion()
            {
                return PersistMinorVersion;
            }

            bool IProjectItem.UnsavedData()
            {
                return m_unsavedData;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                m_unsavedData = false;
            }

            /// <summary>
            /// The memento holds the last displayed path, which may be NoPath or null, and the
            /// current unsaved flag.
            /// </summary>
            void IProjectItem.Save(out ProjectItemMemento itemMemento)
            {
                var m = new FocusFaderPathMemento()
                {
                    Path = LastDisplayedValue as RegularityRegularValueEventArgs
                };
                var me = (IProjectItem)this;
                itemMemento = new ProjectItemMemento(m, me.Name(), me.FileName(),
                    me.DataMajorVersion(), me.DataMinorVersion(), me.UnsavedData());
            }

            void IProjectItem.Load(ProjectItemMemento itemMemento)
            {
                // A missing memento, or one of another type, throws instead of being ignored.
                if (itemMemento == null || itemMemento.Memento == null)
                    throw new System.NullReferenceException("Memento is null.");

                var m = (itemMemento.Memento as FocusFaderPathMemento);
                if (m == null)
                    throw new System.InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(FocusFaderPathMemento)));

                // A memento with no path, even after legacy conversion, leaves the current value
                // as it is.
                if (m.Path == null)
                    return;

                SendToDisplays(m.Path);
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            void IProjectItem.Clear()
            {
                SendToDisplays(NoPath);
            }

            void IProjectItem.SafeShutdown()
            {
            }

            void IProjectItem.WaitForSafeShutdownCompletion()
            {
            }

            /// <summary>
            /// Accepts saved data whose major version is at most PersistVersion (1); data with a
            /// higher major version is rejected.
            /// </summary>
            bool IProjectItem.CheckValidDataVersion(int dataMajorVersion)
            {
                return (dataMajorVersion <= (this as IProjectItem).DataMajorVersion());
            }
        }
    }
}
