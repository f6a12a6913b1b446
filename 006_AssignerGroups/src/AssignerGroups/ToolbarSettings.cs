using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// GroupSelectionFunction is a predefined Function with a Boolean badge which is switched on by user input.
    /// This is somewhat analagous to a push button activated switch - it triggers other actions but has little
    /// visual impact itself, except its LED.<br></br>
    /// <br></br>
    /// On activation its LED is lit and the swaps held in its <see cref="AllocateEmulator"/> are applied, so that at each
    /// swap point a new FunctionGroup becomes visible.<br></br>
    /// <br></br>
    /// If it refers to a <see cref="DialogTable"/>, activating it switches off every other GroupSelectionFunction
    /// registered with that <see cref="DialogTable"/>. Where the <see cref="DialogTable"/> names a GroupSelectionFunction
    /// to select on switch off, activating a lit GroupSelectionFunction switches that one on instead.
    /// <br></br>
    /// <br></br>
    /// The possible input to this <see cref="AssignerFunction"/>, using <see cref="AssignerFunction.Input"/> is
    /// an <see cref="SwitchEventType.Activated"/> or <see cref="SwitchEventType.Momentary"/> switch.
    /// </summary>
    public class ToolbarSettings : AssignerFunction
    {
        private static readonly SeverityTraceSource SSeverityTraceSource = new SeverityTraceSource("GroupSelectionFunction", true);
        private static readonly LedValueEventArgs SDefaultOffLed = LedValueEventArgs.Off;
        /// <summary>
        /// Filled by constructors and emptied by ReplaceOutline, which sets it to null; building an
        /// instance with switchOnAtStartup after that throws.
        /// </summary>
        private static List<ToolbarSettings> SStartupSelections = new List<ToolbarSettings>();
        /// <summary>
        /// Keyed by the id hash; Dictionary.Add throws on a second instance with the same hash, so
        /// each id may be constructed only once.
        /// </summary>
        private static readonly Dictionary<ulong, ToolbarSettings> SGroupSelectionFunctions = new Dictionary<ulong, ToolbarSettings>();
        private readonly AssemblySettings _swapper;
        private LedValueEventArgs _ledState ;
        private readonly DialogTable _switchMachine;
        private readonly bool _useSwitchOffFunction;

        /// <summary>
        /// Registers the SEL console commands once per process, before the first instance exists.
        /// </summary>
        static ToolbarSettings()
        {
            TestGroup();
        }

        /// <summary>
        /// Primary constructor throughout
        /// </summary>
        /// <param name="name"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        /// <param name="legends"></param>
        /// <param name="selectionMachine"></param>
        /// <param name="colour"></param>
        /// <param name="switchOnAtStartup"></param>
        /// <param name="useSwitchOffFunction"></param>
        public ToolbarSettings(String name,
                                   AssignerRegularity regularity,
                                   int regular,
                                   int index,
                                   String[] legends,
                                   DialogTable selectionMachine,
                                   LedColourType colour = LedColourType.Default,
                                   bool switchOnAtStartup = false,
                                   bool useSwitchOffFunction = false)
            : base(name, regularity, regular, index, DisplayAs.LedAndLabel, SDefaultOffLed, InputValidity.Match, OutputValidity.Match, DisplayUnits.Full, colour, true)
        {
            AddLegends(legends);
            _swapper = new AssemblySettings();
            _useSwitchOffFunction = useSwitchOffFunction;
            _ledState = SDefaultOffLed;
            // Without a DialogTable the function is never switched off by others, and the
            // switch-off path in Input must not be reached.
            if (selectionMachine != null)
            {
                _switchMachine = selectionMachine;
                selectionMachine.SearchPartition(this);
            }

            // Registration happens in the constructor, so even unused instances can be found by
            // the console commands.
            SGroupSelectionFunctions.Add(Id.HashU64, this);

            if (switchOnAtStartup)
            {
                SStartupSelections.Add(this);
            }
        }        

        /// <summary>
        /// Alternative constructor utilizing a <see cref="FunctionId"/>.
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="legends"></param>
        /// <param name="selectionMachine"></param>
        /// <param name="switchOnAtStartup"></param>
        /// <param name="useSwitchOffFunction"></param>
        public ToolbarSettings(FunctionId functionId,
                                   String[] legends,
                                   DialogTable selectionMachine,
                                   bool switchOnAtStartup = false,
                                   bool useSwitchOffFunction = false)
            : this(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, legends, selectionMachine, LedColourType.Default, switchOnAtStartup, useSwitchOffFunction)
        {
        }

        /// <summary>
        /// The swap point assignment mechanism
        /// </summary>
        public AssemblySettings AllocateEmulator
        {
            get { return _swapper; }
        }

        /// <summary>
        /// Input processing (via the usual channel) - react to user switching this on.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var switchValueEventArgs = e as SwitchValueEventArgs;

            if (switchValueEventArgs != null)
            {
                // Only an Activated press on an already lit function with the flag set takes this
                // path; Momentary always falls through to normal activation. This path
                // dereferences _switchMachine, so the flag assumes a DialogTable was given.
                if (_useSwitchOffFunction && ( _ledState.LedStatus != LedStatus.Off) &&
                    (switchValueEventArgs.SwitchValue == SwitchEventType.Activated))
                {
                    // Activated while already lit: switch on the function selected on switch off instead.
                    var sf = _switchMachine.SelectOnSwitchOffFunction;
                    if (sf != null)
                    {
                        // The chosen function goes through its full Input, lighting it and
                        // switching this one off via the DialogTable.
                        sf.Input(SwitchValueEventArgs.On);
                    }
                }
                else if (switchValueEventArgs.SwitchValue == SwitchEventType.Activated || switchValueEventArgs.SwitchValue == SwitchEventType.Momentary)
                {
                    // The LED is lit and others are switched off before the swaps run, so displays
                    // show the new state first.
                    _ledState = LedValueEventArgs.On;
                    SendToDisplays(_ledState);

                    if (_switchMachine != null)
                    {
                        _switchMachine.DeployIcon(this);
                    }

                    // Swaps are applied on every activation, even if already lit, so repeat
                    // presses reapply the groups.
                    _swapper.PrintStub();
                }
            }
            else
            {
                SSeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Ignoring input of type {0}", e.GetType());
            }
        }

        /// <summary>
        /// Only used by a switch machine object.
        /// </summary>
        public void InsertComponent()
        {
            // Returns early so no redundant Off is sent to displays.
            if (LedValueEventArgs.Off.Equals(_ledState))
            {
                return;
            }

            _ledState = LedValueEventArgs.Off;
            SendToDisplays(_ledState);
        }

        /// <summary>
        /// Calls to switch on all selection functions that require it. Called on completing assigner initialisation.
        /// </summary>
        public static void ReplaceOutline()
        {
            // Runs in construction order; with one DialogTable each later startup selection
            // switches the earlier ones off, so the last one wins.
            foreach (ToolbarSettings sf in SStartupSelections)
            {
                sf.Input(SwitchValueEventArgs.On);
            }

            SStartupSelections = null;
        }

        private static void TestGroup()
        {
            var cmdRoot = Singleton<GroupSite>.Instance.GroupCmdLevel;
            var selectionNode = new PartitionSerializer("SELection", "GroupSelectionFunction diagnostics");
            var showName = "SHOW";
            var showHelp = "Show info on a GroupSelectionFunction";
            var showAction = new MethodAttribute(BuildAction);
            var showCommand = new TreeNodeSerializer(showName, showHelp, showAction, new BuilderStack[]
                                                    {
                                                        new TextFileManager("name",
                                                                           "The name of the FunctionGroup"),
                                                        new TextFileManager("regularity",
                                                                           "The regularity of the FunctionGroup"),
                                                        new TextFileManager("regular",
                                                                           "The regularity of the FunctionGroup"),
                                                        new TextFileManager("index",
                                                                           "The regularity of the FunctionGroup")
                                                    });

            selectionNode.CheckMenuItem(showCommand);

            var fireName = "FIRE";
            var fireHelp = "Swap a GroupSelectionFunction's groups as if user has pressed it.";
            var fireAction = new MethodAttribute(SplitSolution);
            var fireCommand = new TreeNodeSerializer(fireName, fireHelp, fireAction, new BuilderStack[]
                                                            {
                                                                new TextFileManager("name",
                                                                                   "The name of the FunctionGroup"),
                                                                new TextFileManager("regularity",
                                                                                   "The regularity of the FunctionGroup"),
                                                                new TextFileManager("regular",
                                                                                   "The regularity of the FunctionGroup"),
                                                                new TextFileManager("index",
                                                                                   "The regularity of the FunctionGroup")
                                                            });

            selectionNode.CheckMenuItem(fireCommand);
            cmdRoot.CheckMenuItem(selectionNode);
        }

        /// <summary>
        /// Needs all four arguments to parse; on a parse failure it returns null without a message,
        /// while an unknown id prints one.
        /// </summary>
        private static ToolbarSettings CheckTemplate(DriveInfo args)
        {
            ToolbarSettings value = null;
            string symbolValue;
            AssignerRegularity regularityValue;
            int regularValue, indexValue;
            if (args.UncheckMethod("name", out symbolValue) &&
                args.GenerateDockingPane("regularity", out regularityValue) &&
                args.ExitActivator("regular", out regularValue) &&
                args.ExitActivator("index", out indexValue))
            {
                var functionId = new FunctionId(symbolValue, regularityValue, regularValue, indexValue);
                ToolbarSettings sf;
                if (SGroupSelectionFunctions.TryGetValue(functionId.HashU64, out sf))
                {
                    value = sf;
                }
                else
                {
                    Console.WriteLine("Failed to find GroupSelectionFunction {0}", functionId);
                }
            }

            return value;
        }

        private static void BuildAction(DriveInfo args)
        {
            var sf = CheckTemplate(args);
            if (sf != null)
            {
                Console.WriteLine("GroupSelectionFunction {0} contains swapper:", sf.Id);
                sf.AllocateEmulator.GenerateDockingPane();
            }
        }

        private static void SplitSolution(DriveInfo args)
        {
            var sf = CheckTemplate(args);
            if (sf != null)
            {
                Console.WriteLine("GroupSelectionFunction {0} being applied.", sf.Id);
                // Goes through Input like a real press, so a lit function with the switch-off flag
                // redirects rather than reapplies.
                sf.Input(SwitchValueEventArgs.On);
            }
        }
    }
}
