namespace DawControl {
    using PRIRORA.DawControl;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Provides details of how MIDI ports should me use when outputting or when Messages are received from individual MIDI
    /// ports, depending on the controller mode.
    /// </summary>
    internal static class MackiePortBehaviour {
        #region OutgoingMessagePortBehaviour lookup functions

        /// <summary>
        /// Selects the output behaviour for a message. Channel strip messages pass straight through; edit shift goes to the
        /// second port in HUI mode; all other messages go to the first port.
        /// </summary>
        ///
        /// <param name="dawType"> The controller setting (MCU or HUI). </param>
        /// <param name="message"> The message type. </param>
        ///
        /// <returns>
        /// The appropriate message port behaviour.
        /// </returns>
        public static OutgoingMessagePortBehaviour GetOutgoingBehaviour( DawType dawType, DawControlMessage message ) {
            OutgoingMessagePortBehaviour behaviour;

            // Per-channel messages go through on the port their channel belongs to.
            switch ( message ) {
                case DawControlMessage.Solo:
                case DawControlMessage.Cut:
                case DawControlMessage.RecReady:
                case DawControlMessage.ChVSel:
                case DawControlMessage.ChVPot:
                case DawControlMessage.Select:
                case DawControlMessage.Touched:
                case DawControlMessage.FaderToZero:
                case DawControlMessage.Fader:
                case DawControlMessage.RecRdyAll:
                case DawControlMessage.AllFaderToZero:
                case DawControlMessage.SelFadersToZero:
                    behaviour = OutgoingMessagePortBehaviour.StraightThrough;
                    break;

                case DawControlMessage.EdShift:
                    // Edit shift is sent on the second port only in HUI mode. In MCU mode it goes
                    // on the first port.
                    behaviour = ( dawType == DawType.hui ? OutgoingMessagePortBehaviour.SendOnSecondPort : OutgoingMessagePortBehaviour.SendOnFirstPort );
                    break;

                default:
                    behaviour = OutgoingMessagePortBehaviour.SendOnFirstPort;  // All other messages on port 1 by default.
                    break;
            }

            return behaviour;
        }
        #endregion

        #region IncomingMessagePortBehaviour lookup functions

        /// <summary>
        /// Selects the incoming behaviour for a message. Meter, name and V-Pot LED messages pass straight through; outside
        /// HUI mode, messages that are sent on the first port update all ports.
        /// </summary>
        ///
        /// <param name="dawType"> The controller setting (MCU or HUI). </param>
        /// <param name="message"> The message type. </param>
        ///
        /// <returns>
        /// The appropriate message port behaviour.
        /// </returns>
        public static IncomingMessagePortBehaviour GetIncomingBehaviour( DawType dawType, DawControlMessage message ) {
            bool notHui = dawType != DawType.hui;

            IncomingMessagePortBehaviour behaviour;

            // Meters, names and V-Pot LEDs are specific to each unit, so they never fan out to
            // other ports.
            switch ( message ) {
                case DawControlMessage.MetersLeft:
                case DawControlMessage.MetersRight:
                case DawControlMessage.ChName:
                case DawControlMessage.ChScrib:
                case DawControlMessage.MeterPeakHoldLeft:
                case DawControlMessage.MeterPeakHoldRight:
                case DawControlMessage.MeterOverloadLeft:
                case DawControlMessage.MeterOverloadRight:
                case DawControlMessage.ChVPotLed:
                    behaviour = IncomingMessagePortBehaviour.StraightThrough;
                    break;

                default:
                    // Messages that are sent on the first port update all ports.
                    OutgoingMessagePortBehaviour outgoing = GetOutgoingBehaviour( dawType, message );

                    // Outside HUI mode, a message that goes out on the first port is copied to all
                    // ports when it comes in. In HUI mode, every incoming message passes straight
                    // through.
                    behaviour = ( notHui && outgoing == OutgoingMessagePortBehaviour.SendOnFirstPort ) ? IncomingMessagePortBehaviour.FirstPortUpdatesAll : IncomingMessagePortBehaviour.StraightThrough;
                    break;
            }

            return behaviour;
        }
        #endregion
    }
}
