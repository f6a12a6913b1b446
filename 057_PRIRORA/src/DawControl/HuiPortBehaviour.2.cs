namespace DawControl {
    using PRIRORA.DawControl;

    ///
    /// <summary>
    /// Provides details of how MIDI ports should me use when outputting or when Messages are received from individual MIDI
    /// ports.
    /// </summary>
    internal static class HuiPortBehaviour {
        #region OutgoingMessagePortBehaviour lookup functions

        /// <summary>
        /// Selects the output behaviour for a message.
        /// </summary>
        ///
        /// <param name="message"> The message type. </param>
        ///
        /// <returns>
        /// The output behaviour for the message.
        /// </returns>
        public static OutgoingMessagePortBehaviour GetOutgoingBehaviour( DawControlMessage message ) {
            OutgoingMessagePortBehaviour behaviour;

            // Bank, jog and channel strip mode messages are sent once, on the first port only.
            switch ( message ) {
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
                    behaviour = OutgoingMessagePortBehaviour.SendOnFirstPort;
                    break;

                // These modes are sent to every port, so every unit of the surface shows the same
                // mode and automation state.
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
                    behaviour = OutgoingMessagePortBehaviour.SendOnAllPorts;
                    break;

                // Any message not listed goes out on the port it was addressed to.
                default:
                    behaviour = OutgoingMessagePortBehaviour.StraightThrough;
                    break;
            }

            return behaviour;
        }
        #endregion

        #region IncomingMessagePortBehaviour lookup functions

        /// <summary>
        /// Gets the incoming message port behaviour for the passed in message; all messages pass straight through.
        /// </summary>
        ///
        /// <param name="message"> The message type. </param>
        ///
        /// <returns>
        /// An incoming message port behaviour.
        /// </returns>
        public static IncomingMessagePortBehaviour GetIncomingBehaviour( DawControlMessage message ) {
            // Every incoming message is passed through unchanged, whatever its type.
            return IncomingMessagePortBehaviour.StraightThrough;
        }
        #endregion
    }
}
