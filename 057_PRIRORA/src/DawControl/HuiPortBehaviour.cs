using Options;
using PRIRORA.DawControl;
using PRIRORA.NetworkTypes;

namespace DawControl
{
    /// <summary>
    /// Methods for deciding what to do with control messages received from the DAW or the surface
    /// user interface.
    /// </summary>
    internal static class HuiPortBehaviour
    {
        /// <summary>
        /// Decides whether messages coming out of the Dusk or the DAW should be
        /// sent to one port, both ports or neither port (straight through).
        /// </summary>
        /// <param name="message">The control message to be handled</param>
        /// <returns>Straight through, send to first port only or send to both ports.</returns>
        public static OutgoingMessagePortBehaviour GetOutgoingBehaviour(DawControlMessage message)
        {
            OutgoingMessagePortBehaviour action;
            
            switch (message)
            {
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
                    {
                        action = OutgoingMessagePortBehaviour.SendOnFirstPort;
                        break;
                    }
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
                    {
                        action = OutgoingMessagePortBehaviour.SendOnAllPorts;
                        break;
                    }
                default:
                    {
                        action = OutgoingMessagePortBehaviour.StraightThrough;
                        break;
                    }
            }

            return action;
        }

        /// <summary>
        /// Decides whether messages coming out of the DAW should be
        /// sent to one port, both ports or neither port (straight through).
        /// </summary>
        /// <param name="message">The control message to be handled</param>
        /// <returns>Always straight through.</returns>
        public static IncomingMessagePortBehaviour GetIncomingBehaviour(DawControlMessage message)
        {
            return IncomingMessagePortBehaviour.StraightThrough;
        }
    }
}
