/*
 * Builds a set of display assigners that show the master selected path, its display number and its
 * regularity label. ActivatorProvider.DisconnectBitmap creates two PathNumberAssigner and two
 * RegularityStringAssigner instances. It passes both lists into a MasterSelectedPathAssigner,
 * which pushes each accepted path on to every child and saves and restores it as a project item.
 * It then subscribes to the "Overview" connection, whose property events replay the last path and
 * fall back to master regularity 0 on failure. ImageSet creates per-slot text displays, and
 * MemoryScope forwards path values straight to its displays.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;


namespace GraphicsAssigner
{
    /// <summary>
    /// Every field stays null until DisconnectBitmap runs, so the overview handler and the nested
    /// assigners only work after that call.
    /// </summary>
    public class ActivatorProvider : PRIRORA.UtilsLib.Singleton<ActivatorProvider>
    {
        #region Project Tree Integration

        /// <summary>
        /// The two lists below are the same instances handed to the master assigner, so updates
        /// made here and updates made inside it reach the same children.
        /// </summary>
        private MasterSelectedPathAssigner masterSelectedPathAssigner;
        private List<PathNumberAssigner> pathNumberAssigners;
        private List<RegularityStringAssigner> regularityStringAssigners;

        #endregion

        #region binding assigners
        private LineProvider overviewConnection;
        #endregion

        public ActivatorProvider()
        {
            
        }

        #region Private functions
        /// <summary>
        /// Fallback path of master regularity and regular 0, the same value that Load and Clear
        /// build for a reset.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs defaultPath = new RegularityRegularValueEventArgs(AssignerRegularity.MasterRegularity, 0);

        #endregion

        #region Public functions

        /// <summary>
        /// Creates the master selected path assigners and listens to the overview connection.
        /// </summary>
        public void DisconnectBitmap()
        {
            // The child assigners are built first because the master assigner's constructor takes
            // both lists.
            pathNumberAssigners = new List<PathNumberAssigner>();
            // For display number 7 these give "7" and "007". The missing texts "-" and "---" are
            // the initial values and are shown whenever the map returns -1.
            pathNumberAssigners.Add(new PathNumberAssigner("MasterSelectedPathShortFormatRegular", "{0}", "-"));
            pathNumberAssigners.Add(new PathNumberAssigner("MasterSelectedPathLongFormatRegular", "{0:000}", "---"));
            
            regularityStringAssigners = new List<RegularityStringAssigner>();
            // The flag selects LongLabel (true) or the short Label (false) when the regularity is
            // published.
            regularityStringAssigners.Add(new RegularityStringAssigner("MasterSelectedPathShortFormatRegularity", false));
            regularityStringAssigners.Add(new RegularityStringAssigner("MasterSelectedPathLongFormatRegularity", true));
            
            // Constructing the master also registers it as a project item when a tree client
            // exists.
            masterSelectedPathAssigner = new MasterSelectedPathAssigner("MasterSelectedPath", pathNumberAssigners, regularityStringAssigners);
            
            // The handler is attached last, after every assigner it reads has been created.
            overviewConnection = CommandManager.Instance.FindConnection("Overview") as LineProvider;
            overviewConnection.propStoreSet += OnOverviewPropertySet;
            
        }

        /// <summary>
        /// Ignores id and value and re-sends the last displayed path through ReplaceDeployment. A
        /// result of -1 resets the master and all children to defaultPath.
        /// </summary>
        void OnOverviewPropertySet(int id, int value)
        {
            // The cast gives null while no RegularityRegularValueEventArgs has been displayed, for
            // example before any input, since the master starts with a null initial value.
            var path = masterSelectedPathAssigner.LastDisplayedValue as RegularityRegularValueEventArgs;
            if(path == null || overviewConnection == null )
            {
                return;
            }
            if (overviewConnection.ReplaceDeployment(0, path.Regular, path.Regularity) == -1)
            {
                // Calls SendToDisplays directly rather than Input, so this revert skips the
                // equality check and does not mark project data as unsaved.
                masterSelectedPathAssigner.SendToDisplays(defaultPath);
                
                foreach (PathNumberAssigner assigner in pathNumberAssigners)
                {
                    assigner.SetPath(defaultPath.Regularity, defaultPath.Regular);
                }
                foreach (RegularityStringAssigner assigner in regularityStringAssigners)
                {
                    assigner.DisplayedRegularity = defaultPath.Regularity;
                }
            }
        }
        #endregion
        #region Nested type: MasterSelectedPathAssigner

        /// <summary>
        /// Assigner for the master selected path.
        /// </summary>
        private sealed class MasterSelectedPathAssigner : AssignerFunction, PRIRORA.NetworkTypes.DirectData.IProjectItem
        {
            #region Assigner path constraints

            private const int PathConstraint_PathNumber = 1;
            private const int PathConstraint_IdHeader = 1;

            #endregion

            /// <summary>
            /// Used only by Load to warn when no project data is supplied.
            /// </summary>
            static readonly PRIRORA.Severity.SeverityTraceSource TraceSource = new PRIRORA.Severity.SeverityTraceSource("MasterSelectedPath", true);
            private readonly List<PathNumberAssigner> pathNumberAssigners;
            private readonly List<RegularityStringAssigner> regularityStringAssigners;

            #region Project Tree Methods
            /// <summary>
            /// Set only by Input and cleared only through ClearUnsavedDataFlag. Load, Clear and the
            /// overview fallback leave it unchanged.
            /// </summary>
            private bool unsavedData;
            #endregion

            public MasterSelectedPathAssigner(string id, List<PathNumberAssigner> pathNumberAssigners, List<RegularityStringAssigner> regularityStringAssigners)
                : base(
                    id,
                    AssignerRegularity.ClientRegularity,
                    0,
                    0,
                    DisplayAs.EditRegUsbBitmap,
                    null,
                    InputValidity.NonRegular,
                    OutputValidity.OnlySellingPoint,
                    DisplayUnits.AbsoluteValue,
                    LedColourType.Disable,true)
            {
                this.pathNumberAssigners = pathNumberAssigners;
                this.regularityStringAssigners = regularityStringAssigners;
                // Without a tree client the assigner still works but is never registered, so it
                // takes no part in project save or load.
                if (PRIRORA.UtilsLib.Singleton<Project.TreeNodeManager>.Instance.Client != null)
                {
                    PRIRORA.UtilsLib.Singleton<Project.TreeNodeManager>.Instance.Client.AddProjectItem(this);
                }
            }
            
            /// <summary>
            /// Non-path values and a path equal to LastDisplayedValue are dropped. A repeated
            /// selection therefore neither republishes the children nor sets the unsaved flag.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                var path = e as RegularityRegularValueEventArgs;
                if (path == null)
                {
                    return;
                }
                if (path.Equals(LastDisplayedValue))
                {
                    return;
                }
                SendToDisplays(path);

                unsavedData = true;
                
                foreach (PathNumberAssigner assigner in pathNumberAssigners)
                {
                    assigner.SetPath(path.Regularity, path.Regular);
                }
                foreach (RegularityStringAssigner assigner in regularityStringAssigners)
                {
                    assigner.DisplayedRegularity = path.Regularity;
                }
            }

            #region IProjectItem implementation

            /// <summary>
            /// This name also serves as the file name and appears in the trace and exception
            /// messages.
            /// </summary>
            string PRIRORA.NetworkTypes.DirectData.IProjectItem.Name()
            {
                return "MasterSelectedPath";
            }

            string PRIRORA.NetworkTypes.DirectData.IProjectItem.FileName()
            {
                return (this as PRIRORA.NetworkTypes.DirectData.IProjectItem).Name();
            }

            /// <summary>
            /// CheckValidDataVersion accepts data whose major version is at most this value, so
            /// data with major version 1 or lower loads and 2 is rejected.
            /// </summary>
            int PRIRORA.NetworkTypes.DirectData.IProjectItem.DataMajorVersion()
            {
                return 1;
            }

            int PRIRORA.NetworkTypes.DirectData.IProjectItem.DataMinorVersion()
            {
                return 1;
            }

            bool PRIRORA.NetworkTypes.DirectData.IProjectItem.UnsavedData()
            {
                return unsavedData;
            }

            void PRIRORA.NetworkTypes.DirectData.IProjectItem.ClearUnsavedDataFlag()
            {
                unsavedData = false;
            }

            /// <summary>
            /// Stores the last displayed path, possibly null, together with the current unsaved
            /// flag. The flag itself is not cleared here.
            /// </summary>
            void PRIRORA.NetworkTypes.DirectData.IProjectItem.Save(out byte[] savedData)
            {
                var memento = new PRIRORA.GraphicsAssignerLib.MasterSelectedPathMemento
                {
                    Path = LastDisplayedValue as RegularityRegularValueEventArgs
                };

                PRIRORA.NetworkTypes.DirectData.IProjectItem item = this;

                var holder = new PRIRORA.NetworkTypes.ProjectItemMemento(memento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
                savedData = item.SerializeData(holder);
            }

            /// <summary>
            /// Null data only logs a warning. A missing memento or one of the wrong type throws,
            /// and a memento with a null path leaves the current display untouched.
            /// </summary>
            void PRIRORA.NetworkTypes.DirectData.IProjectItem.Load(byte[] data)
            {
                if (data == null)
                {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "No project data for project item {0}", (this as PRIRORA.NetworkTypes.DirectData.IProjectItem).Name());
                    return;
                }
                PRIRORA.NetworkTypes.ProjectItemMemento holder = (this as PRIRORA.NetworkTypes.DirectData.IProjectItem).DeserializeData(data);

                if (holder == null || holder.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }
                var memento = holder.Memento as PRIRORA.GraphicsAssignerLib.MasterSelectedPathMemento;
                if (memento == null)
                {
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", holder.Memento.GetType(), typeof(PRIRORA.GraphicsAssignerLib.MasterSelectedPathMemento)));
                }
                if (memento.Path == null)
                {
                    return;
                }
                // A saved path with a slave regularity is replaced by master regularity 0. Any
                // other saved path is restored as stored.
                RegularityRegularValueEventArgs path = AssignerRegularityHelper.IsSlaveRegularity(memento.Path.Regularity) ? new RegularityRegularValueEventArgs(AssignerRegularity.MasterRegularity, 0) : memento.Path;

                // Bypasses Input, so a restored path is not marked as unsaved data.
                SendToDisplays(path);
                foreach (PathNumberAssigner assigner in pathNumberAssigners)
                {
                    assigner.SetPath(path.Regularity, path.Regular);
                }
                foreach (RegularityStringAssigner assigner in regularityStringAssigners)
                {
                    assigner.DisplayedRegularity = path.Regularity;
                }
            }

            void PRIRORA.NetworkTypes.DirectData.IProjectItem.WaitForLoadCompletion()
            {
            }

            void PRIRORA.NetworkTypes.DirectData.IProjectItem.Clear()
            {
                RegularityRegularValueEventArgs path = new RegularityRegularValueEventArgs(AssignerRegularity.MasterRegularity, 0);

                SendToDisplays(path);
                foreach (PathNumberAssigner assigner in pathNumberAssigners)
                {
                    assigner.SetPath(path.Regularity, path.Regular);
                }
                foreach (RegularityStringAssigner assigner in regularityStringAssigners)
                {
                    assigner.DisplayedRegularity = path.Regularity;
                }
            }

            /// <summary>
            /// The known-type list must match the one in DeserializeData, or the memento type
            /// cannot be restored.
            /// </summary>
            byte[] PRIRORA.NetworkTypes.DirectData.IProjectItem.SerializeData(PRIRORA.NetworkTypes.ProjectItemMemento memento)
            {
                var editor = new Project.Editor();
                return editor.AttachFile(memento, new List<Type> { typeof(PRIRORA.GraphicsAssignerLib.MasterSelectedPathMemento) });
            }

            PRIRORA.NetworkTypes.ProjectItemMemento PRIRORA.NetworkTypes.DirectData.IProjectItem.DeserializeData(byte[] data)
            {
                // The version is checked before any deserialization, and an unsupported major
                // version throws InvalidDataException.
                if (!(this as PRIRORA.NetworkTypes.DirectData.IProjectItem).CheckValidDataVersion(data))
                {
                    throw new System.IO.InvalidDataException("Bad data version for " + (this as PRIRORA.NetworkTypes.DirectData.IProjectItem).Name());
                }
                var editor = new Project.Editor();
                return editor.ReduceSelection(data, new List<Type> { typeof(PRIRORA.GraphicsAssignerLib.MasterSelectedPathMemento) });
            }

            bool PRIRORA.NetworkTypes.DirectData.IProjectItem.CheckValidDataVersion(byte[] data)
            {
                // Only the major version is compared; the minor version is never checked.
                int header = PRIRORA.NetworkTypes.DirectData.ClientDataHeader.GetMajorVersion(data);
                return header <= (this as PRIRORA.NetworkTypes.DirectData.IProjectItem).DataMajorVersion();
            }

            #endregion
        }
        #endregion
        #region Nested type:PathNumberAssigner

        /// <summary>
        /// Assigner for pathnumbers.
        /// </summary>
        private class PathNumberAssigner : AssignerFunction
        {
            /// <summary>
            /// A composite format string applied to the display number, such as "{0:000}".
            /// </summary>
            private readonly string format;
            private readonly string missingText;

            private AssignerRegularity regularity;
            private int regular;
            /// <summary>
            /// Starts at -1, the same value as a missing number. A first Publish that also yields
            /// -1 therefore sends nothing and leaves the constructor's missing text showing.
            /// </summary>
            private int displayNumber = -1;

            public PathNumberAssigner(string id, string text, string missingText)
                    : base(
                        id,
                        AssignerRegularity.ClientRegularity,
                        0,
                        0,
                        DisplayAs.TextField,
                        new TextValueEventArgs(missingText),
                        InputValidity.OnlySellingPoint,
                        OutputValidity.OnlySellingPoint,
                        DisplayUnits.AbsoluteValue,
                        LedColourType.Disable,true)
            {
                this.format = text;
                this.missingText = missingText;


                // Subscribed in the constructor so a change to the path number map republishes the
                // text without a new SetPath call.
                PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
            }


            protected override void Input(ValueEventArgs e)
            {
                // nothing to read
            }

            /// <summary>
            /// Stores the path, then publishes. Displays only update when the resulting display
            /// number differs from the last one sent.
            /// </summary>
            public void SetPath(AssignerRegularity regularity, int regular)
            {
                this.regularity = regularity;
                this.regular = regular;
                Publish();
            }

            /// <summary>
            /// Map changes for other regularities are ignored.
            /// </summary>
            private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
            {
                if (e.Regularity == regularity)
                {
                    Publish();
                }
            }

            private void Publish()
            {
                // A result of -1 means the path has no number, so missingText is sent instead of
                // formatted text.
                int newNumber = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
                if (displayNumber == newNumber)
                {
                    return;
                }
                displayNumber = newNumber;
                SendToDisplays(displayNumber != -1 ? new TextValueEventArgs(string.Format(format, displayNumber)) : new TextValueEventArgs(missingText));
            }

        }
        #endregion
        #region Nested type:RegularityStringAssigner

        /// <summary>
        /// Assigner for RegularityString.
        /// </summary>
        private class RegularityStringAssigner : AssignerFunction
        {
            private readonly bool longFormat;
            
            private AssignerRegularity regularity;
            /// <summary>
            /// Lets the first assignment through even when it equals the enum default held in
            /// regularity.
            /// </summary>
            private bool regularityPublished;

            public RegularityStringAssigner(string id,bool longFormatEnabled)
                : base(
                    id,
                    AssignerRegularity.ClientRegularity,
                    0,
                    0,
                    DisplayAs.TextField,
                    new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.MasterRegularity)),
                    InputValidity.OnlySellingPoint,
                    OutputValidity.OnlySellingPoint,
                    DisplayUnits.AbsoluteValue,
                    LedColourType.Disable,true)
            {
                this.longFormat = longFormatEnabled;
            }

            public AssignerRegularity DisplayedRegularity
            {
                set
                {
                    // The first set always publishes, even when it matches the field's enum
                    // default, so the display replaces its initial label.
                    if (regularityPublished && regularity == value)
                    {
                        return;
                    }
                    regularity = value;
                    regularityPublished = true;
                    Publish();
                }
            }

            protected override void Input(ValueEventArgs e)
            {
                // nothing to read
            }

            private void Publish()
            {
                // For example, longFormat true shows LongLabel(regularity) while false shows
                // Label(regularity).
                string text = this.longFormat ? AssignerRegularityHelper.LongLabel(regularity) : AssignerRegularityHelper.Label(regularity);
                SendToDisplays(new TextValueEventArgs(text));
            }
        }
        #endregion
    }

    /// <summary>
    /// Each construction creates one string display per regular of AllEffectsRegularity, labelled
    /// with its two-digit slot number, so slot 3 shows "03". The created assigners are not kept in
    /// any field.
    /// </summary>
    public class ImageSet
    {
        public ImageSet()
        {
            PathGuiAssignersActive = true;
            string assignersName = "FXSlots";
            CreateRackElementAssigners(assignersName);
        }
        /// <summary>
        /// Static and therefore shared; any ImageSet construction sets it to true for all
        /// instances.
        /// </summary>
        private static bool PathGuiAssignersActive = false;
        private static readonly AssignerRegularity contentAssignerRegularity = AssignerRegularity.AllEffectsRegularity;

        private void CreateRackElementAssigners(string assignersName)
        {
            int rackNum, slotNum;
            foreach(int regular in AssignerRegularityHelper.AllRegulars(contentAssignerRegularity))
            {
                EffectsRackMap.GetRackAndRackElement(regular,out rackNum, out slotNum);
                new PRIRORA.AssignerLib.StringDisplayAssignerFunction(assignersName + ".RackElement", contentAssignerRegularity, regular, 0, new TextValueEventArgs(String.Format("{0:00}",slotNum)), null);
            }
        }
    }

    /// <summary>
    /// A regularity selector that starts at master regularity 0 and forwards every path value to
    /// its displays. It has no equality check and no project-item tracking.
    /// </summary>
    public class MemoryScope : AssignerFunction
    {
        private static readonly RegularityRegularValueEventArgs containerEnabled = new RegularityRegularValueEventArgs(AssignerRegularity.MasterRegularity, 0);
        public MemoryScope(string id,AssignerRegularity options=AssignerRegularity.ClientRegularity, int pathNumber=0, int idHeader=0)
            : base(
                id,
                options,
                pathNumber,
                idHeader,
                DisplayAs.RegularitySelector,
                containerEnabled,
                InputValidity.NonRegular,
                OutputValidity.OnlySellingPoint,
                DisplayUnits.AbsoluteValue,
                LedColourType.Disable,true)
            {
                AddLegend("Sel");

            }

        protected override void Input(ValueEventArgs e)
        {
            var path = e as RegularityRegularValueEventArgs;
            if(path != null)
            {
                SendToDisplays(path);
            }
        }
    }
}
