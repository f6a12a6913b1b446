/*
 * Keeps one shared "master selected path" and the text functions that show it in step with each
 * other. Initialise must run before anything else, because it builds the two number functions, the
 * two label functions and the path function that shares those lists, and it subscribes to the
 * "Overview" tree. A path arriving through MasterSelectedPathFunction.Input is sent to displays
 * and then pushed into every number and label function, and project Load and Clear push a restored
 * or empty path the same way. OnOverviewChanged resets all of them to the no-path value when the
 * overview tree reports -1 for the last displayed path.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using Project;

namespace GraphicsAssigner
{
    /// <summary>
    /// The constructor builds nothing, so every instance field stays null until Initialise is
    /// called.
    /// </summary>
    public class MasterSelectedPathManager : Singleton<MasterSelectedPathManager>
    {
        public MasterSelectedPathManager() : base()
        {

        }

        /// <summary>
        /// Exposes the same static id that MasterSelectedPathFunction passes to its base
        /// constructor, so other code can address this function by id.
        /// </summary>
        public static NetworkFunctionId MasterSelectedPathId
        {
            get
            {
                return masterSelectedPathId;
            }
        }

        public void Initialise()
        {
            // The short format turns 7 into "7" and the long format turns 7 into "007"; "-" or
            // "---" is shown instead when the map lookup returns -1.
            numberFunctions = new List<NumberTextFunction>
            {
                new NumberTextFunction("MasterSelectedPathShortFormatRegular", "{0}", "-"),
                new NumberTextFunction("MasterSelectedPathLongFormatRegular", "{0:000}", "---")
            };
            // The bool chooses the text: false gives AssignerRegularityHelper.Label and true gives
            // LongLabel in TypeLabelFunction.UpdateDisplay.
            labelFunctions = new List<TypeLabelFunction>
            {
                new TypeLabelFunction("MasterSelectedPathShortFormatRegularity", false),
                new TypeLabelFunction("MasterSelectedPathLongFormatRegularity", true)
            };
            // The path function holds these same list instances, so its Input, Load and Clear
            // update exactly the functions created above.
            selectedPathFunction = new MasterSelectedPathFunction(numberFunctions, labelFunctions);
            // Kept in a field so that OnOverviewChanged can query it with the currently displayed
            // path.
            overview = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream("Overview") as LineStreamRegistryTree;
            // Both int arguments of the event are ignored by the handler; it works only from the
            // last displayed value.
            overview.categoryEnabled += new ConfigAttributeRegistryTree(OnOverviewChanged);
        }

        private void OnOverviewChanged(int first, int second)
        {
            // The cast gives null when nothing has been displayed yet or the value is another
            // type, and then there is no path to check.
            RegularityRegularValueEventArgs regularityRegularValueEventArgs = selectedPathFunction.LastDisplayedValue as RegularityRegularValueEventArgs;

            if (regularityRegularValueEventArgs == null || overview == null)
            {
                return;
            }

            // Only a result of -1 for the current regular and regularity triggers the reset; any
            // other result leaves the selection and all text functions unchanged.
            if (overview.DetachBuilder(0, regularityRegularValueEventArgs.Regular, regularityRegularValueEventArgs.Regularity) == -1)
            {
                // The reset sends NoRegularity with regular 0 and pushes the same pair into every
                // number and label function, matching what IProjectItem.Clear does.
                selectedPathFunction.SendToDisplays(noPath);

                foreach (NumberTextFunction numberFunction in numberFunctions)
                {
                    numberFunction.SetPath(noPath.Regularity, noPath.Regular);
                }

                foreach (TypeLabelFunction labelFunction in labelFunctions)
                {
                    labelFunction.Regularity = noPath.Regularity;
                }
            }
        }

        /// <summary>
        /// Regularity All with regular and element 0 at the Virtual location; the nested path
        /// function is built on this id.
        /// </summary>
        private static readonly NetworkFunctionId masterSelectedPathId = new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.All, 0, 0, AssignerFunctionLocation.Virtual);

        /// <summary>
        /// A single shared read-only instance used as the reset value by OnOverviewChanged.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs noPath = new RegularityRegularValueEventArgs(AssignerRegularity.NoRegularity, 0);

        private LineStreamRegistryTree overview;

        private MasterSelectedPathFunction selectedPathFunction;

        private List<NumberTextFunction> numberFunctions;

        private List<TypeLabelFunction> labelFunctions;

        /// <summary>
        /// The bidirectional function that holds the selected path and also acts as a project item,
        /// so the last displayed path can be saved and restored.
        /// </summary>
        private sealed class MasterSelectedPathFunction : AssignerFunction, IProjectItem
        {
            public MasterSelectedPathFunction(List<NumberTextFunction> numberFunctions, List<TypeLabelFunction> labelFunctions) : base(masterSelectedPathId, DisplayAs.Striptable, null, InputValidity.BidirectionalOnly, OutputValidity.Both, DisplayUnits.Absolute, LedColourType.IndicatorPalette, true)
            {
                this.numberFunctions = numberFunctions;
                this.labelFunctions = labelFunctions;

                // Registration happens only when a project client exists; without one the function
                // still works but is not added as a project item here.
                if (Singleton<Project.NodeRegistryTree>.Instance.Client != null)
                {
                    Singleton<Project.NodeRegistryTree>.Instance.Client.AddProjectItem(this);

                    // Lists MasterSelectedPathMemento as the memento type to serialise for this
                    // item, matching the type that Save creates and Load expects.
                    Singleton<Project.NodeRegistryTree>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type>
                    {
                        typeof(MasterSelectedPathMemento)
                    });
                }
            }

            private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterSelectedPath", true);

            private const int MajorVersion = 1;

            private const int MinorVersion = 1;

            private readonly List<NumberTextFunction> numberFunctions;

            private readonly List<TypeLabelFunction> labelFunctions;

            /// <summary>
            /// Set by Input, cleared only by ClearUnsavedDataFlag; Load and Clear leave it as it
            /// is.
            /// </summary>
            private bool unsavedData;

            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs regularValue = e as RegularityRegularValueEventArgs;

                // A value equal to the last displayed one returns early, so repeating a path
                // neither re-sends it nor marks the data unsaved.
                if (regularValue == null || regularValue.Equals(LastDisplayedValue))
                {
                    return;
                }

                SendToDisplays(regularValue);

                unsavedData = true;

                foreach (NumberTextFunction numberFunction in numberFunctions)
                {
                    numberFunction.SetPath(regularValue.Regularity, regularValue.Regular);
                }

                foreach (TypeLabelFunction labelFunction in labelFunctions)
                {
                    labelFunction.Regularity = regularValue.Regularity;
                }
            }

            string IProjectItem.Name()
            {
                return "MasterSelectedPath";
            }

            /// <summary>
            /// Returns the same text as Name, "MasterSelectedPath".
            /// </summary>
            string IProjectItem.FileName()
            {
                return ((IProjectItem)this).Name();
            }

            int IProjectItem.DataMajorVersion()
            {
                return 1;
            }

            int IProjectItem.DataMinorVersion()
            {
                return 1;
            }

            bool IProjectItem.UnsavedData()
            {
                return unsavedData;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                unsavedData = false;
            }

            void IProjectItem.Save(out ProjectItemMemento memento)
            {
                // Path becomes null when the last displayed value is not a path value, and Load
                // then returns without changing anything.
                MasterSelectedPathMemento pathMemento = new MasterSelectedPathMemento
                {
                    Path = LastDisplayedValue as RegularityRegularValueEventArgs
                };

                IProjectItem projectItem = this;

                // The memento also records the current unsaved flag and version 1.1.
                memento = new ProjectItemMemento(pathMemento, projectItem.Name(), projectItem.FileName(), projectItem.DataMajorVersion(), projectItem.DataMinorVersion(), projectItem.UnsavedData());
            }

            void IProjectItem.Load(ProjectItemMemento memento)
            {
                // The checks run in order: no memento only logs a warning, an empty inner memento
                // throws NullReferenceException, a wrong type throws InvalidCastException, and a
                // null Path returns silently.
                if (memento == null)
                {
                    MasterSelectedPathFunction.trace.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", new object[]
                    {
                        ((IProjectItem)this).Name()
                    });

                    return;
                }

                if (memento.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }

                MasterSelectedPathMemento pathMemento = memento.Memento as MasterSelectedPathMemento;

                if (pathMemento == null)
                {
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", memento.Memento.GetType(), typeof(MasterSelectedPathMemento)));
                }

                if (pathMemento.Path == null)
                {
                    return;
                }

                // A saved path with a slave regularity is not restored; NoRegularity with regular
                // 0 is shown instead.
                RegularityRegularValueEventArgs regularityRegularValueEventArgs = AssignerRegularityHelper.IsSlaveRegularity(pathMemento.Path.Regularity) ? new RegularityRegularValueEventArgs(AssignerRegularity.NoRegularity, 0) : pathMemento.Path;

                SendToDisplays(regularityRegularValueEventArgs);

                foreach (NumberTextFunction numberFunction in numberFunctions)
                {
                    numberFunction.SetPath(regularityRegularValueEventArgs.Regularity, regularityRegularValueEventArgs.Regular);
                }

                foreach (TypeLabelFunction labelFunction in labelFunctions)
                {
                    labelFunction.Regularity = regularityRegularValueEventArgs.Regularity;
                }
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            void IProjectItem.Clear()
            {
                // Shows the empty path and pushes it into every number and label function, so all
                // of them fall back to their empty text.
                RegularityRegularValueEventArgs regularityRegularValueEventArgs = new RegularityRegularValueEventArgs(AssignerRegularity.NoRegularity, 0);

                SendToDisplays(regularityRegularValueEventArgs);

                foreach (NumberTextFunction numberFunction in numberFunctions)
                {
                    numberFunction.SetPath(regularityRegularValueEventArgs.Regularity, regularityRegularValueEventArgs.Regular);
                }

                foreach (TypeLabelFunction labelFunction in labelFunctions)
                {
                    labelFunction.Regularity = regularityRegularValueEventArgs.Regularity;
                }
            }

            void IProjectItem.SafeShutdown()
            {
            }

            bool IProjectItem.CheckValidDataVersion(int majorVersion)
            {
                // Accepts any major version up to 1, so 1 passes and 2 fails; the minor version is
                // not checked.
                return majorVersion <= ((IProjectItem)this).DataMajorVersion();
            }
        }

        /// <summary>
        /// Shows the display number of the selected path as text, with the same logic as
        /// PathNumberTextFunction.
        /// </summary>
        private class NumberTextFunction : AssignerFunction
        {
            public NumberTextFunction(string name, string format, string emptyText) : base(name, AssignerRegularity.All, 0, 0, DisplayAs.AlphaText, new TextValueEventArgs(emptyText), InputValidity.Any, OutputValidity.Both, DisplayUnits.Absolute, LedColourType.IndicatorPalette, true)
            {
                this.format = format;
                this.emptyText = emptyText;

                PathNumMapViewer.TheViewer.MapChanged += new EventHandler<AssignerRegularityEventArgs>(OnMapChanged);
            }

            /// <summary>
            /// Display-only: incoming values are ignored, and the text changes only through SetPath
            /// or map changes.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }

            public void SetPath(AssignerRegularity regularity, int regular)
            {
                this.regularity = regularity;
                this.regular = regular;

                UpdateDisplay();
            }

            /// <summary>
            /// Only a map change for the stored regularity causes a new lookup.
            /// </summary>
            private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
            {
                if (e.Regularity == regularity)
                {
                    UpdateDisplay();
                }
            }

            private void UpdateDisplay()
            {
                int num = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);

                // Sends nothing when the looked-up number is unchanged, so repeated SetPath calls
                // for the same path send no text.
                if (displayNumber == num)
                {
                    return;
                }

                displayNumber = num;

                // With the long format, 5 becomes "005", and -1 shows emptyText.
                SendToDisplays(displayNumber != -1 ? new TextValueEventArgs(string.Format(format, displayNumber)) : new TextValueEventArgs(emptyText));
            }

            private readonly string format;

            private readonly string emptyText;

            private AssignerRegularity regularity;

            private int regular;

            /// <summary>
            /// Starts at -1, matching the emptyText default passed to the base, so a first lookup
            /// that also gives -1 sends nothing.
            /// </summary>
            private int displayNumber = -1;
        }

        private class TypeLabelFunction : AssignerFunction
        {
            public TypeLabelFunction(string name, bool longLabel) : base(name, AssignerRegularity.All, 0, 0, DisplayAs.AlphaText, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.NoRegularity)), InputValidity.Any, OutputValidity.Both, DisplayUnits.Absolute, LedColourType.IndicatorPalette, true)
            {
                this.longLabel = longLabel;
            }

            public AssignerRegularity Regularity
            {
                set
                {
                    // Only a changed regularity sends a new label, so pushing the same regularity
                    // again does nothing.
                    if (regularity != value)
                    {
                        regularity = value;
                        UpdateDisplay();
                    }
                }
            }

            protected override void Input(ValueEventArgs e)
            {
            }

            private void UpdateDisplay()
            {
                string text = longLabel ? AssignerRegularityHelper.LongLabel(regularity) : AssignerRegularityHelper.Label(regularity);

                SendToDisplays(new TextValueEventArgs(text));
            }

            private readonly bool longLabel;

            private AssignerRegularity regularity;
        }
    }
}
