using PRIRORA.AssignerLib.ServerSide;
using PRIRORA.AssignerLib.FunctionConfigs;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    #region Class Documentation

    /// <summary> The OrSwitch function controller borg
    /// </summary>
    public class OrSwitchFunction : CombineSwitchesFunction
    {
        #region Nested Types

        /// <summary> Nested enum to determine behaviour of Input method,
        /// InputToFirstFunction sends input to the first switch only, InputToAllFunctions sends input to all switches
        /// </summary>
        public enum SwitchInputBehaviour
        {
            InputToFirstFunction,
            InputToAllFunctions
        }

        #endregion

        #region Fields

        private readonly SwitchInputBehaviour m_inputBehaviour;

        #endregion

        #region Override Methods
        #region Computation methods

        /// <summary> The Display data has been connected
        /// <para> Will process any validity data </para></summary>
        protected override void ControlDisplayed()
        {
            if (m_initComplete)
            {
                // With no switch controls the loop does nothing and the indicator is sent Off.
                bool logicalOutput = false; // We need at least one control in the correct state, so we start by assuming there's not one in the correct state
                for (int i = 0; i < m_switchControls.Length; ++i)
                {
                    bool currentControlIsValid = false;
                    HelperControl currentControl = m_switchControls[i];
                    // A switch without prepare or display data, or whose output is not valid,
                    // never lights the combined indicator.
                    if (currentControl.PrepareData != null && currentControl.PrepareData.OutputValid == OutputValidity.Valid && currentControl.DisplayData != null)
                    {
                        // Any LED status other than Off, including blinking or coloured states,
                        // counts as on.
                        bool switchOn = !(currentControl.DisplayData.LedStatus == LedStatus.Off);
                        // Without desired states, a lit LED counts as the wanted state; otherwise
                        // each switch must match its own entry, so m_desiredStates is indexed in
                        // step with m_switchControls.
                        currentControlIsValid = m_desiredStates == null ? switchOn : switchOn == m_desiredStates[i];
                    }

                    if (currentControlIsValid) // if we just found a switch in the right state we can stop looking
                    {
                        logicalOutput = true;
                        break;
                    }
                }
                SendToDisplays(logicalOutput ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        /// <summary> Checks prepare data for all switches
        /// <para>Only the first switch is checked when input is sent to the first function only</para></summary>
        protected override bool CombinedInputValid()
        {
            bool validInput;
            switch (m_inputBehaviour)
            {
                case SwitchInputBehaviour.InputToAllFunctions:
                // Any value outside the two named behaviours falls back to checking all switches,
                // as InputToAllFunctions does.
                default:
                    validInput = base.CombinedInputValid();
                    break;
                case SwitchInputBehaviour.InputToFirstFunction:
                    // With no switch controls, input is reported as invalid.
                    validInput = false;
                    // In first-switch mode only the switch that will receive presses is checked,
                    // so the validity of the others does not block input.
                    if (m_switchControls.Length > 0)
                    {
                        HelperControl firstControl = m_switchControls[0];
                        validInput = firstControl.PrepareData != null && firstControl.PrepareData.InputValid == InputValidity.Valid;
                    }
                    break;
            }
            return validInput;
        }
        #endregion

        #region Input methods
        /// <summary> Input event from a single switch
        /// <para>Will depending on the <seealso cref="SwitchInputBehaviour"/> either send the input to all switches,
        /// or just to the first switch</para></summary>
        protected internal override void Input(ValueEventArgs e)
        {
            switch (e)
            {
                case SwitchValueEventArgs valueEvent:
                    // The behaviour here must match CombinedInputValid, so input only goes to
                    // switches whose validity was checked.
                    switch (m_inputBehaviour)
                    {
                        case SwitchInputBehaviour.InputToFirstFunction:
                            if (m_switchControls.Length > 0)
                                m_switchControls[0].SendValueToFunction(valueEvent);
                            break;
                        case SwitchInputBehaviour.InputToAllFunctions:
                            // The same event object is handed to every switch in order.
                            foreach (HelperControl switchControl in m_switchControls)
                                switchControl.SendValueToFunction(valueEvent);
                            break;
                    }
                    break;
                // Only switch events are routed; any other event type is traced as an error and
                // dropped.
                default:
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Received invalid input of type {0}", e.GetType());
                    break;
            }
        }
        #endregion

        #endregion
    }

    #endregion
}
