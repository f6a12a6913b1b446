/*
 * A switch LED function that also reports each input it receives to a shared
 * SwitchInputNotifierManager, tagged with this function's regular. The manager decides which event
 * types are relayed and which other functions receive them.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class InputNotifierSwitchLedDawAssignerFunction : SwitchLedDawAssignerFunction
    {
        public InputNotifierSwitchLedDawAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends, DawControlMessage dawControlMessage,
            SwitchInputNotifierManager switchInputNotifierManager, bool sendsToDaw = true, bool receivesFromDaw = true,
            System.Nullable<bool> lightWhilstPressed = default, System.Nullable<OutgoingMessagePortBehaviour> outgoingMessagePortBehaviour = default,
            System.Nullable<IncomingMessagePortBehaviour> incomingMessagePortBehaviour = default)
            : base(functionId, legends, dawControlMessage, sendsToDaw, receivesFromDaw, lightWhilstPressed, outgoingMessagePortBehaviour, incomingMessagePortBehaviour)
        {
            m_switchInputNotifierManager = switchInputNotifierManager;
        }

        /// <summary>
        /// The manager is notified before the base handles the input, so notifier functions receive
        /// the event before this switch acts on it.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            m_switchInputNotifierManager.NotifyOfNewInput(Regular, e);
            base.Input(e);
        }

        readonly SwitchInputNotifierManager m_switchInputNotifierManager;
    }
}
