/*
 * A switch LED function that belongs to a set in which pressing one switch releases any other that
 * is lit. Each function adds itself to the set when it is built. On a press it asks the set to
 * inject a Release into every other member whose last LED state was not Off, and only then handles
 * its own press.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class IntercancellingSwitchLedDawAssignerFunction : SwitchLedDawAssignerFunction
    {
        public IntercancellingSwitchLedDawAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends, DawControlMessage dawControlMessage,
            MomentarySwitchLedDawAssignerFunctionIntercancelSet intercancelSet, bool receivesFromDaw = true, bool lightWhilstPressed = false,
            System.Nullable<OutgoingMessagePortBehaviour> outgoingMessagePortBehaviour = default, System.Nullable<IncomingMessagePortBehaviour> incomingMessagePortBehaviour = default) :
            base(functionId, legends, dawControlMessage, true, receivesFromDaw, lightWhilstPressed, outgoingMessagePortBehaviour, incomingMessagePortBehaviour)
        {
            m_intercancelSet = intercancelSet;
            intercancelSet.AddSwitchFunction(this);
        }

        /// <summary>
        /// Pressed means the last value sent to the displays was an LED value with a status other
        /// than Off. It is false before any LED value has been sent, and after a non-LED value.
        /// </summary>
        public bool IsPressed()
        {
            return m_currentLedValue != null && m_currentLedValue.LedStatus != PRIRORA.NetworkTypes.LedStatus.Off;
        }

        public void InjectRelease()
        {
            Input(PRIRORA.NetworkTypes.SwitchValueEventArgs.Release);
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            PRIRORA.NetworkTypes.SwitchValueEventArgs switchArgs = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;

            if (switchArgs != null)
            {
                if (switchArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Press)
                {
                    // The other switches are released before base.Input handles this press.
                    m_intercancelSet.ActOnFunctionPress(this);
                }
            }
            
            base.Input(e);
        }

        public override void SendToDisplays(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            m_currentLedValue = e as PRIRORA.NetworkTypes.LedValueEventArgs;
            base.SendToDisplays(e);
        }

        private PRIRORA.NetworkTypes.LedValueEventArgs m_currentLedValue;
        private readonly MomentarySwitchLedDawAssignerFunctionIntercancelSet m_intercancelSet;
    }
}
