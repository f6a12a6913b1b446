/*
 * Maps each DAW control message, per DAW type, to how it is routed across ports.
 * GetPortForDawCommand picks the outgoing rule. GetDawCommandBehaviourOnPort picks the incoming
 * rule, and for any message outside its own straight-through list it reuses the outgoing result.
 * Both are static lookups with no shared state.
 */
using PRIRORA.DawControl;
using PRIRORA.NetworkTypes;

namespace DawControl
{
    internal static class DawTypeLayoutLookup
    {
        public static OutgoingMessagePortBehaviour GetPortForDawCommand(DawType dawType, DawControlMessage type)
        {
            switch (type)
            {
                // These channel-strip messages pass straight through whatever the DAW type.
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
                    return OutgoingMessagePortBehaviour.StraightThrough;

                default:
                    // Only EdShift under DAW_PYRAMIX_MOVIE goes to the second port; every other
                    // unlisted message, for any DAW type, goes to the first.
                    if (dawType == DawType.DAW_PYRAMIX_MOVIE && type == DawControlMessage.EdShift)
                        return OutgoingMessagePortBehaviour.SendOnSecondPort;
                    else
                        return OutgoingMessagePortBehaviour.SendOnFirstPort;
            }
        }

        public static IncomingMessagePortBehaviour GetDawCommandBehaviourOnPort(DawType dawType, DawControlMessage type)
        {
            // True for every DAW type except DAW_PYRAMIX_MOVIE, so under that type every incoming
            // message ends up straight through.
            bool isMtcProfile = !(dawType == DawType.DAW_PYRAMIX_MOVIE);
            switch (type)
            {
                case DawControlMessage.MetersLeft:
                case DawControlMessage.MetersRight:
                case DawControlMessage.ChName:
                case DawControlMessage.ChScrib:
                case DawControlMessage.MeterPeakHoldLeft:
                case DawControlMessage.MeterPeakHoldRight:
                case DawControlMessage.MeterOverloadLeft:
                case DawControlMessage.MeterOverloadRight:
                case DawControlMessage.ChVPotLed:
                    return IncomingMessagePortBehaviour.StraightThrough;
                default:
                    var portBehaviour = GetPortForDawCommand(dawType, type);
                    // For example, EdShift under any other DAW type maps outgoing to
                    // SendOnFirstPort and so incoming to FirstPortUpdatesAll, while Solo maps to
                    // StraightThrough both ways.
                    if (isMtcProfile && portBehaviour == OutgoingMessagePortBehaviour.SendOnFirstPort)
                    {
                        return IncomingMessagePortBehaviour.FirstPortUpdatesAll;
                    }
                    else
                    {
                        return IncomingMessagePortBehaviour.StraightThrough;
                    }
            }
        }
    }
}
