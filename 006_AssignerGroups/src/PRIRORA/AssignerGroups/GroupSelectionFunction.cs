/*
 * Provides a switch-style function that, when pressed, lights its LED, switches off the other
 * members of its intercancel set and swaps in the function groups held by its
 * FunctionGroupSwapper. Each instance is recorded in a static table keyed by its FunctionId hash,
 * and instances built with defaultOn are queued until MakeInitialSelections presses them. The
 * static constructor adds SHOW and FIRE commands under the group manager's command level. These
 * commands find a recorded function by name, regularity, regular and index, then either print its
 * swapper or press it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.AssignerGroups
{
    public class GroupSelectionFunction : AssignerFunction
    {
        #region Public Constructors

        /// <summary>
        /// The function starts with the off LED value and an empty swapper, which callers fill
        /// through the FunctionGroupSwapper property; a null selectedLedValue means
        /// LedValueEventArgs.On is shown when the function is selected.
        /// </summary>
        public GroupSelectionFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, GroupSelectionFunctionIntercancelSet intercancelSet, LedColourType baseColour = LedColourType.Red, bool defaultOn = false, bool allowSwitchOff = false, LedValueEventArgs selectedLedValue = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, DefaultLedOffValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, baseColour, true)
        {
            this.AddLegends(legends);
            this.selectedLedValue = selectedLedValue ?? LedValueEventArgs.On;
            this.swapper = new FunctionGroupSwapper();
            this.allowSwitchOff = allowSwitchOff;
            this.isOn = false;
            if (intercancelSet != null)
            {
                this.intercancelSet = intercancelSet;
                intercancelSet.AddFunction(this);
            }

            // Dictionary.Add throws ArgumentException if a function with the same id hash was
            // already constructed.
            allFunctions.Add(this.Id.HashU64, this);
            if (defaultOn)
            {
                initialSelections.Add(this);
            }
        }

        public GroupSelectionFunction(FunctionId functionId, string[] legends, GroupSelectionFunctionIntercancelSet intercancelSet, bool defaultOn = false, bool allowSwitchOff = false)
            : this(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index,
                  legends, intercancelSet, LedColourType.Red, defaultOn, allowSwitchOff, null)
        {
        }

        #endregion Public Constructors

        public FunctionGroupSwapper FunctionGroupSwapper => this.swapper;

        #region Protected Methods

        protected override void Input(ValueEventArgs e)
        {
            // Only switch events are handled; any other event type is traced as an error and
            // otherwise ignored.
            if (e is SwitchValueEventArgs switchValue)
            {
                // When switching off is allowed and this function is already on, a press or on
                // event does not reselect it. Instead it forwards On to the set's
                // SelectOnSwitchOffFunction, where both exist, and returns without swapping or
                // changing isOn.
                if ((this.allowSwitchOff) && (this.isOn))
                {
                    if ((switchValue.SwitchValue == SwitchEventType.Press) || (switchValue.SwitchValue == SwitchEventType.On))
                    {
                        this.intercancelSet?.SelectOnSwitchOffFunction?.Input(SwitchValueEventArgs.On);
                        return;
                    }
                }

                // Off and other switch values fall through with no effect. Selecting marks the
                // function on, shows the selected LED, asks the set to switch off the others, and
                // swaps the groups last.
                if ((switchValue.SwitchValue == SwitchEventType.On) || (switchValue.SwitchValue == SwitchEventType.Press))
                {
                    this.isOn = true;
                    this.SendToDisplays(this.selectedLedValue);
                    if (this.intercancelSet != null) // and it has an intercancel set
                    {
                        this.intercancelSet.SwitchOffOtherFunctions(this); // so that the intercancel set can cancel out this one
                    }
                    this.swapper.Swap();
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Ignoring input of type {0}", e.GetType());
            }
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// The LED is turned off only while the function is on, so repeated calls send nothing
        /// more; this method does not swap any groups back.
        /// </summary>
        public void SwitchOffLed()
        {
            if (this.isOn)
            {
                this.isOn = false;
                this.SendToDisplays(DefaultLedOffValue);
            }
        }

        /// <summary>
        /// The list is cleared afterwards, so a later call selects only the functions built since.
        /// </summary>
        public static void MakeInitialSelections()
        {
            if (initialSelections != null)
            {
                // Each queued function is pressed in construction order through Input, the same
                // path a user press takes.
                foreach (GroupSelectionFunction func in initialSelections)
                {
                    func.Input(SwitchValueEventArgs.On);
                }
            }

            initialSelections.Clear();
        }

        #endregion Public Methods

        #region Private Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GroupSelectionFunction");
        private static readonly LedValueEventArgs DefaultLedOffValue = LedValueEventArgs.Off;
        /// <summary>
        /// Filled by constructors given defaultOn and emptied by MakeInitialSelections.
        /// </summary>
        private static List<GroupSelectionFunction> initialSelections = new List<GroupSelectionFunction>();
        /// <summary>
        /// Lookup table for the SHOW and FIRE commands, keyed by FunctionId.HashU64 and filled by
        /// every constructor.
        /// </summary>
        private static readonly Dictionary<ulong, GroupSelectionFunction> allFunctions = new Dictionary<ulong, GroupSelectionFunction>();

        private readonly FunctionGroupSwapper swapper;
        private readonly GroupSelectionFunctionIntercancelSet intercancelSet;
        private readonly LedValueEventArgs selectedLedValue;
        private bool isOn;
        private readonly bool allowSwitchOff;

        #endregion Private Fields

        #region Static Printers

        /// <summary>
        /// Deploys the requisite CmdInterpCommands
        /// </summary>
        static GroupSelectionFunction()
        {
            // A static constructor runs once, before the first instance is built or any static
            // member is used, so the commands exist as soon as the type is first touched.
            DeployCommands();
        }

        private static void DeployCommands()
        {
            // The SELection level is added beneath the level taken from the GroupManager
            // singleton, so both commands are reached through that level.
            var groupCmdLevel = Singleton<GroupManager>.Instance.GroupCmdLevel;

            var functionCmdLevel = new CmdLevel("SELection", "GroupSelectionFunction diagnostics");

            functionCmdLevel.AddCmd(new Cmd("SHOW", "Show info on a GroupSelectionFunction",
                ShowFunction,
                new MandatoryArgument("name", "The name of the FunctionGroup"),
                new MandatoryArgument("regularity", "The regularity of the FunctionGroup"),
                new MandatoryArgument("regular", "The regularity of the FunctionGroup"),
                new MandatoryArgument("index", "The regularity of the FunctionGroup")));

            functionCmdLevel.AddCmd(new Cmd("FIRE", "Swap a GroupSelectionFunction's groups as if user has pressed it.",
                FireFunction,
                new MandatoryArgument("name", "The name of the FunctionGroup"),
                new MandatoryArgument("regularity", "The regularity of the FunctionGroup"),
                new MandatoryArgument("regular", "The regularity of the FunctionGroup"),
                new MandatoryArgument("index", "The regularity of the FunctionGroup")));

            groupCmdLevel.AddCmd(functionCmdLevel);
        }

        /// <summary>
        /// Returns null if any of the four arguments is missing or fails to parse, and also when no
        /// recorded function has the id; only the second case prints a message. The id is rebuilt
        /// from the arguments and looked up by its hash.
        /// </summary>
        private static GroupSelectionFunction FindFunction(UserArgumentValues args)
        {
            GroupSelectionFunction result = null;

            if (args.GetValueForArgument("name", out string name) &&
                args.GetEnumValueForArgument("regularity", out AssignerRegularity regularity) &&
                args.GetInt32ValueForArgument("regular", out int regular) &&
                args.GetInt32ValueForArgument("index", out int index))
            {
                var id = new FunctionId(name, regularity, regular, index);
                if (allFunctions.TryGetValue(id.HashU64, out GroupSelectionFunction found))
                {
                    result = found;
                }
                else
                {
                    Console.WriteLine("Failed to find GroupSelectionFunction {0}", id);
                }
            }
            return result;
        }

        private static void ShowFunction(UserArgumentValues args)
        {
            var cf = FindFunction(args);
            if (cf != null)
            {
                Console.WriteLine("GroupSelectionFunction {0} contains swapper:", cf.Id);
                cf.FunctionGroupSwapper.ShowSwapInfo();
            }
        }

        private static void FireFunction(UserArgumentValues args)
        {
            var cf = FindFunction(args);
            if (cf != null)
            {
                Console.WriteLine("GroupSelectionFunction {0} being applied.", cf.Id);
                // The press goes through Input exactly as a user press does, including the
                // already-on path when switching off is allowed.
                cf.Input(SwitchValueEventArgs.On);
            }
        }

        #endregion Static Printers
    }
}
