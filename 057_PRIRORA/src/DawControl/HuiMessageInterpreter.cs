#region Using Directives

using PRIRORA.DawControl;

#endregion

// ReSharper disable CommentTypo

namespace DawControl
{
    /// <summary>
    /// Returns how a Logical DAW Control message should be forwarded inorder to send it to the attached DAW(s).
    /// </summary>
    internal static class HuiMessageInterpreter
    {
        public static OutgoingMessagePortBehaviour GetOutgoingPortBehaviour(DawControlMessage message)
        {
            OutgoingMessagePortBehaviour port;
            switch (message)
            {
                // Control Surface jog wheel
                case DawControlMessage.JogWheel:

                // Control Surface Bank Left
                case DawControlMessage.BanksBankLeft:

                // Control Surface Bank Right
                case DawControlMessage.BanksBankRight:

                // Control Surface Channel Left
                case DawControlMessage.BanksChanLeft:

                // Control Surface Channel Right
                case DawControlMessage.BanksChanRight:

                // Control Surface Ready All
                case DawControlMessage.CsRdyAll:

                // Control Surface Suspend
                case DawControlMessage.CsSuspend:

                // Control Surface Bypass
                case DawControlMessage.CsBypass:

                // Control Surface Assign
                case DawControlMessage.CsAssign:

                // Control Surface Output
                case DawControlMessage.CsOutput:

                // Control Surface Input
                case DawControlMessage.CsInput:

                    // All these messages are single action, non tristate, and behave in a big switch on any DAW input
                    port = OutgoingMessagePortBehaviour.SendOnFirstPort;

                    break;

                    // These buttons are sent on all ports because they cause a mode change on all platforms:
                    //
                    //     CS_FLIP:   MixFlip
                    // or  CS_DEFAULT
                    //     CS_MUTE:   MixMute
                    // or  CS_PAN:    MixPan
                    // or  CS_SENDA:  MixSendA
                    //     ST_AUTO:   MixAuto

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

                    port = OutgoingMessagePortBehaviour.SendOnAllPorts;

                    break;

                default:

                    // Everything else is handled by standard application mode 1 processing i.e. unchanged.
                    port = OutgoingMessagePortBehaviour.StraightThrough;
                    break;
            }

            return port;
        }

        public static IncomingMessagePortBehaviour GetIncomingPortBehaviour(DawControlMessage message)
        {
            return IncomingMessagePortBehaviour.StraightThrough;
        }
    }
}
