namespace DawControl
{
    using PRIRORA.DawControl;

    /// <summary>
    /// Behaviour options for incoming messages
    /// </summary>
    internal static class HuiMessagePortBehaviour
    {
        /// <summary>
        /// Defines how a message should be treated when multiple ports are configured
        /// </summary>
        /// <param name="message">
        /// The message to send.
        /// </param>
        /// <returns>
        /// Kind of behaviour when multiple ports are configured.
        /// </returns>
        public static OutgoingMessagePortBehaviour GetOutgoingMessagePortBehaviour(DawControlMessage message)
        {
            OutgoingMessagePortBehaviour result;
            // Only the messages listed here change routing. Everything else is passed through
            // unchanged.
            switch (message)
            {
                // Bank and channel stepping, the jog wheel and these selection buttons act on the
                // whole surface. They go out on the first port only, so that the action is not
                // repeated once per configured port.
                case DawControlMessage.JogWheel:
                case DawControlMessage.BanksBankLeft:
                case DawControlMessage.BanksBankRight:
                case DawControlMessage.BanksChanLeft:
                case DawControlMessage.BanksChanRight:
                case DawControlMessage.CsRdyAll:
                case DawControlMessage.CsSuspend:
                case DawControlMessage.CsBypass:
                case DawControlMessage.CsAssign:
                case DawControlMessage.CsOutput:
                case DawControlMessage.CsInput:
                    // Port 0 only
                    result = OutgoingMessagePortBehaviour.SendOnFirstPort;
                    break;

                // Send selects, automation modes and these status buttons are sent on every port,
                // so that all surfaces show the same state.
                case DawControlMessage.CsDefault:
                case DawControlMessage.CsMute:
                case DawControlMessage.CsPan:
                case DawControlMessage.CsSendA:
                case DawControlMessage.CsSendB:
                case DawControlMessage.CsSendC:
                case DawControlMessage.CsSendD:
                case DawControlMessage.CsSendE:
                case DawControlMessage.StAuto:
                case DawControlMessage.StGroup:
                case DawControlMessage.AmTrim:
                case DawControlMessage.AmLatch:
                case DawControlMessage.AmRead:
                case DawControlMessage.AmOff:
                case DawControlMessage.AmWrite:
                case DawControlMessage.AmTouch:
                case DawControlMessage.CsFlip:
                    // Send from all ports
                    result = OutgoingMessagePortBehaviour.SendOnAllPorts;
                    break;

                default:
                    // Send as is
                    result = OutgoingMessagePortBehaviour.StraightThrough;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Defines how a message should be handled if it is received on multiple ports
        /// </summary>
        /// <param name="dawControlMessage">
        /// The received message.
        /// </param>
        /// <returns>
        /// Kind of behaviour when multiple messages are received.
        /// </returns>
        public static IncomingMessagePortBehaviour GetIncomingMessagePortBehaviour(DawControlMessage dawControlMessage)
        {
            // Every incoming message is passed through on each port, whatever its type.
            return IncomingMessagePortBehaviour.StraightThrough;
        }
    }
}
