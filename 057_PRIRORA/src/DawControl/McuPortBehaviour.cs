using PRIRORA.DawControl;
using PRIRORA.NetworkTypes;

namespace DawControl
{
    /// <summary>
    /// Methods for deciding what to do with control messages received from the DAW or the surface
    /// user interface.
    /// </summary>
    internal static class McuPortBehaviour
    {
        /// <summary>
        /// Decides whether messages coming out of the Dusk or leaving the DAW should be
        /// sent to one port, both ports or neither port (straight through).
        /// </summary>
        /// <param name="daw">The daw we're acting as driver for</param>
        /// <param name="message">The control message to be handled</param>
        /// <returns>Straight through, send to first port only or send to both ports.</returns>
        public static OutgoingMessagePortBehaviour GetOutgoingBehaviour(DawType daw, DawControlMessage message)
        {
            OutgoingMessagePortBehaviour action;

            switch (message)
            {
                // _Some_ messages need to go out on all ports.
                // _Others_ (chanSel, faderTouch, faderLevel etc.) will cause confusion if they're
                // sent to all ports, so should just be sent straight through.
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
                {
                    action = OutgoingMessagePortBehaviour.StraightThrough;
                    break;
                }
                case DawControlMessage.EdShift:
                {
                    action = daw == DawType.McuCubase
                        ? OutgoingMessagePortBehaviour.SendOnAllPorts
                        : OutgoingMessagePortBehaviour.SendOnFirstPort;
                    break;
                }
                default:
                {
                    action = OutgoingMessagePortBehaviour.SendOnFirstPort;
                    break;
                }
            }

            return action;
        }

        /// <summary>
        /// Decides whether messages coming out of the Dusk or leaving the DAW should be
        /// sent to one port, both ports or neither port (straight through).
        /// </summary>
        /// <param name="daw">The daw we're acting as driver for</param>
        /// <param name="message">The control message to be handled</param>
        /// <returns>Straight through or first port updates all.</returns>
        public static IncomingMessagePortBehaviour GetIncomingBehaviour(DawType daw, DawControlMessage message)
        {
            bool singleDriver = daw != DawType.McuCubase;
            IncomingMessagePortBehaviour action;

            switch (message)
            {
                // These messages are always passed straight through.
                case DawControlMessage.MetersLeft:
                case DawControlMessage.MetersRight:
                case DawControlMessage.ChName:
                case DawControlMessage.ChScrib:
                case DawControlMessage.MeterPeakHoldLeft:
                case DawControlMessage.MeterPeakHoldRight:
                case DawControlMessage.MeterOverloadLeft:
                case DawControlMessage.MeterOverloadRight:
                case DawControlMessage.ChVPotLed:
                {
                    action = IncomingMessagePortBehaviour.StraightThrough;

                    break;
                }
                // These messages are from the DAW, so if we're only driving one DAW we should send
                // them to all ports.
                default:
                {
                    OutgoingMessagePortBehaviour outgoingAction = GetOutgoingBehaviour(daw, message);
                    if (singleDriver && outgoingAction == OutgoingMessagePortBehaviour.SendOnFirstPort)
                    {
                        action = IncomingMessagePortBehaviour.FirstPortUpdatesAll;
                    }
                    else
                    {
                        action = IncomingMessagePortBehaviour.StraightThrough;
                    }

                    break;
                }
            }

            return action;
        }
    }
}
