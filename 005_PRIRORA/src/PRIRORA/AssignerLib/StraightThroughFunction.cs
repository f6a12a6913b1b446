/*
 * Wraps a single assigner control as an assignable function that passes traffic straight through
 * it. Input to the function is sent out through the control. The control's prepare changes,
 * display values and disconnects are relayed back to this function's own controls. An optional
 * colour or legend override is applied to a copy of the control's prepare data. Some constructors
 * build the control from an id or a function id, and one assigns it to an original function.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    public class StraightThroughFunction : AssignerFunction {

        /// <summary>
        /// When true, the legend override is skipped while the control's first legend is blank or
        /// missing.
        /// </summary>
        private readonly bool m_preserveBlankLegends;
        private readonly LedColourType? m_overrideColour;
        private readonly string[] m_overrideLegends;
        private readonly EventAssignerControl m_control;

        #region Constructor

        public StraightThroughFunction(FunctionId functionId, EventAssignerControl control,
            LedColourType? overrideColour = null, string[] overrideLegends = null,
            bool preserveBlankLegends = true) : base(functionId, DisplayAs.DisplayAsSwitch,
            null, InputValidity.InputValid, OutputValidity.OutputInvalid)
        {
            m_control = control;
            m_overrideColour = overrideColour;
            m_overrideLegends = overrideLegends;
            m_preserveBlankLegends = preserveBlankLegends;
            // These handlers are the only path by which the wrapped control's state reaches this
            // function's own controls.
            control.PrepareChanged  += DoControlValidityChanged;
            control.DisplayChanged  += InputToDisplay;
            control.ProcessDisconnectChanged += ControlProcessDisconnect;
        }

        public StraightThroughFunction(EventAssignerControl control) : this(
            new FunctionId(control.Id.Name, control.Id.Regularity, control.Id.Regular, control.Id.Index), control) { }

        public StraightThroughFunction(FunctionId functionId, ControlId controlId,
            LedColourType? overrideColour = null, string[] overrideLegends = null,
            bool preserveBlankLegends = true) : this(functionId, new EventAssignerControl(controlId),
            overrideColour, overrideLegends, preserveBlankLegends) { }

        public StraightThroughFunction(FunctionId functionId, FunctionId originalFunctionId,
            LedColourType? overrideColour = null, string[] overrideLegends = null,
            bool preserveBlankLegends = true) : this(functionId, 
            new EventAssignerControl(functionId.Name + "_control", functionId.Regularity, functionId.Regular, functionId.Index),
            overrideColour, overrideLegends, preserveBlankLegends)
        {
            // This connects the internal control to the function being mirrored.
            AssignToFunction(originalFunctionId);
        }

        public StraightThroughFunction(string functionName, FunctionId originalFunctionId,
            LedColourType? overrideColour = null, string[] overrideLegends = null,
            bool preserveBlankLegends = true) : this(
                new FunctionId(functionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index),
                originalFunctionId, overrideColour, overrideLegends, preserveBlankLegends) { }

        #endregion

        /// <summary>
        /// Used before the control has reported any prepare data: input valid, output invalid.
        /// </summary>
        private static readonly PrepareEventArgs s_defaultPrepareData = new PrepareEventArgs {
            InputValid = InputValidity.InputValid,
            OutputValid = OutputValidity.OutputInvalid,
        };

        public FunctionId FunctionId => Id;

        public ControlId ControlId => m_control.Id;

        public event EventHandler InputForwardedToControl;

        public void AssignToFunction(FunctionId functionId) => Assigner.TheAssigner.AssignById(m_control, functionId);

        protected override void CollatePrepareData() {
            if (PrepareData == null) {
                // Until the control sends prepare data, this falls back to the shared default,
                // which also goes through the override step.
                PrepareData = BatchBuildStub(s_defaultPrepareData);
            }
        }

        private void DoControlValidityChanged(object sender, PrepareEventArgs e) {
            PrepareData = BatchBuildStub(e);
            // Display is not requested here because display values arrive separately through
            // DisplayChanged.
            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        private PrepareEventArgs BatchBuildStub(PrepareEventArgs controlPrepareData) {
            if (m_overrideColour == null && m_overrideLegends == null) {
                // With no overrides, the control's own object is returned as is. Otherwise a clone
                // is changed, so the control's data is left untouched.
                return controlPrepareData;
            }

            var stubPrepareData = (PrepareEventArgs)controlPrepareData.Clone();
            if (m_overrideColour != null) {
                stubPrepareData.BaseColour = m_overrideColour.Value;
            }
            if (m_overrideLegends != null) {
                var controlLegends = controlPrepareData.Legends;
                // Example: if preserveBlankLegends is true and the control's legends are {""}, the
                // control's blank legend is kept. If they are {"A"}, the override replaces them.
                if (!m_preserveBlankLegends || controlLegends != null && controlLegends.Length > 0 && controlLegends[0].Length > 0) {
                    stubPrepareData.Legends = m_overrideLegends;
                }
            }
            return stubPrepareData;
        }

        private void InputToDisplay(object sender, ValueEventArgs displayData) => SendToDisplays(displayData);

        private void ControlProcessDisconnect(object sender, EventArgs e) {
            ProcessDisconnectAllControls();
            // The cached display value is dropped without sending anything, so nothing is shown
            // after a disconnect.
            ClearLastDisplayedValueWithoutSending();
        }

        protected internal override void Input(ValueEventArgs e) {
            m_control.Send(e);
            // Subscribers are told only after the value has been sent to the control.
            InputForwardedToControl?.Invoke(this, EventArgs.Empty);
        }

        public override void Show(string preamble) {
            ShowAssignableFunction(preamble);
            // The marker appears only when the cached data is the shared default object itself.
            Console.WriteLine("{0}Cached Prepare data{1}:", preamble, PrepareData == s_defaultPrepareData ? " (s_defaultPrepareData)" : String.Empty);
            Console.WriteLine("{0}  {1}", preamble, PrepareData);
        }
    }
}
