using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Defines an assigner function that is used to display information to the operator.
    /// It also displays the current value of the assignment target, while the value cannot be changed by the operator.
    /// <para>Properties:</para>
    /// <para>See <see cref="AssignerFunction"/></para>
    /// <para/>
    /// <para>Legends:</para>
    /// <para>See <see cref="AssignerFunction"/></para>
    /// </summary>
    public partial class DisplayFunction : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayFunction"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="index">The index.</param>
        /// <param name="displayString">The display string.</param>
        /// <param name="altDisplayString">The alt display string.</param>
        /// <param name="baseColour">Baseline Display colour</param>
        public DisplayFunction(string name, AssignerRegularity regularity, int regular, int index, string displayString,
            string altDisplayString = null, LedColourType baseColour = LedColourType.Red)
            : this(new FunctionId(name, regularity, regular, index), displayString, altDisplayString, baseColour)
        {
        }

        #region Legends
        /// <summary>
        /// The legends used when the display value is a <see cref="StringListValueEventArgs"/>.
        /// </summary>
        private static readonly string[] urlDisposed = {"DispLgnd"};
        #endregion

        /// <summary>
        /// Called by the system when the function receives a value from assignment target.
        /// <para>This base class usage throws away any value received from assignment target.</para>
        /// </summary>
        /// <param name="e">Value received.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Defines a function that displays legend from another function.
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.AssignerFunction" />
    public class LegendFunction : AssignerFunction
    {
        public LegendFunction(string name, AssignerRegularity regularity, int regular, int index, string originalFunctionName, AssignerFunctionLocation originalFunctionLocation)
                             : this(new FunctionId(name, regularity, regular, index), originalFunctionName, originalFunctionLocation)

        {
        }

        public LegendFunction(FunctionId functionId, string originalFunctionName, AssignerFunctionLocation originalFunctionLocation)
            : base(functionId, DisplayAs.DisplayAsString, new StringListValueEventArgs(), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            // The helper name comes from this function's name, so each legend function gets its
            // own helper control.
            helperControl = new AutoEventAssignerControl(functionId.Name + "_HelperCtrl");
            helperControl.PrepareChanged += OnHelperPrepareChanged;
            AddLegends(Legends);
            // Binds the helper to the original function at the same regularity, regular and index,
            // so this function mirrors that function's legends and colour.
            Assigner.TheAssigner.AssignByName(helperControl, originalFunctionName, functionId.Regularity, functionId.Regular, functionId.Index, originalFunctionLocation);
        }

        private AutoEventAssignerControl helperControl;
        private static readonly string[] Legends = { "Lgnd" };

        private void OnHelperPrepareChanged(object sender, PrepareEventArgs e)
        {
            SetBaseColour(e.BaseColour);
            // A null legend list is sent as an empty list, so the display is cleared rather than
            // left on stale legends.
            SendToDisplays(e.Legends != null ? new StringListValueEventArgs(e.Legends.ToList()) : new StringListValueEventArgs());
        }

        /// <summary>
        /// Called by the system when the function receives a value from assignment target.
        /// <para>This base class usage throws away any value received from assignment target.</para>
        /// </summary>
        /// <param name="e">Value received.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Defines a function that displays formatted legend from another function.
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.AssignerFunction" />
    public class FormattedLegendFunction : AssignerFunction
    { 
        /// <summary>
        /// Shared, initially empty text shown until the original function prepares.
        /// </summary>
        private static readonly TextValueEventArgs InitialDisplay = new TextValueEventArgs(string.Empty);
        private AutoEventAssignerControl helperControl;
        private readonly string formatString;
        private static readonly string[] Legends = { "FmLg" };

        public FormattedLegendFunction(
                                       string name,
                                       AssignerRegularity regularity,
                                       int regular,
                                       int index,
                                       string originalFunctionName, AssignerFunctionLocation originalFunctionLocation, string formatString)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsString, InitialDisplay, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            this.formatString = formatString;
            helperControl = new AutoEventAssignerControl(name + "_HelperCtrl");
            helperControl.PrepareChanged += OnHelperPrepareChanged;
            AddLegends(Legends);
            // Unlike LegendFunction, this binds using the separate name arguments rather than a
            // FunctionId.
            Assigner.TheAssigner.AssignByName(helperControl, originalFunctionName, regularity, regular, index, originalFunctionLocation);
        }

        private void OnHelperPrepareChanged(object sender, PrepareEventArgs e)
        {
            SetBaseColour(e.BaseColour);
            // formatString must contain a placeholder such as {0} for the longest legend, and an
            // invalid format string throws here.
            string content = string.Format(formatString, e.LongestLegend());
            SendToDisplays(new TextValueEventArgs(content));
        }

        /// <summary>
        /// Called by the system when the function receives a value from assignment target.
        /// <para>This base class usage throws away any value received from assignment target.</para>
        /// </summary>
        /// <param name="e">Value received.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Defines an assigner function that holds an on/off state, toggled by switch presses, and shows it as a tally.
    /// <para>Properties:</para>
    /// <para>See <see cref="AssignerFunction"/></para>
    /// <para/>
    /// <para>Legends:</para>
    /// <para>See <see cref="AssignerFunction"/></para>
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.AssignerFunction" />
    public class ToggleSwitchFunction : AssignerFunction
    {
        public ToggleSwitchFunction(string name, AssignerRegularity regularity, int regular, int index,
                                    string[] legends = null, bool initialState = false)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            if (legends != null)
            {
                AddLegends(legends);
            }
            // The state is stored before the first display update, so the tally shows initialState
            // from construction.
            state = initialState;
            UpdateDisplay();

        }

        /// <summary>
        /// Sends the local <see cref="state"/> to the connected displays immediately.
        /// </summary>
        private void UpdateDisplay()
        {
            SendToDisplays(state ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private bool state;

        /// <summary>
        /// Called by the system when the function receives a value from assignment target.
        /// Operator indicates a switch action on the assigned control.
        /// </summary>
        /// <param name="e">Value received from the assigned control, expected to be a switch value.</param>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sw = e as SwitchValueEventArgs;
            if (sw != null)
            {
                bool doSave = false;

                // Press flips the state, while ForceOn and ForceOff set it no matter what it was;
                // releases change nothing and send nothing.
                if (sw.SwitchValue == SwitchEventType.Press) // toggle on key press
                {
                    state = !state;
                    doSave = true;
                }
                else if (sw.SwitchValue == SwitchEventType.On)
                {
                    state = true;
                    doSave = true;
                }
                else if (sw.SwitchValue == SwitchEventType.Off)
                {
                    state = false;
                    doSave = true;
                }

                // The display is re-sent only after a handled switch action, even if a forced
                // value equals the current state.
                if (doSave)
                {
                    UpdateDisplay();
                }
            }
        }
    }
}
