#region Using Directives

using System;
using PRIRORA.DawControl;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable CommentTypo

namespace DawControl
{
    /// <summary>
    /// Returns how a Logical DAW Control message is to be encoded from the Surface to
    /// the Daw (as it depends on what type of DAW it is connected to).
    /// </summary>
    internal static class McuMessageInterpreter
    {
        public static OutgoingMessagePortBehaviour GetOutgoingPortBehaviour(DawType dawType, DawControlMessage message)
        {
            OutgoingMessagePortBehaviour port;
            switch (message)
            {
                // Solo messages
                case DawControlMessage.Solo:

                // Cut messages
                case DawControlMessage.Cut:

                // Record enable message(s)
                case DawControlMessage.RecReady:

                // Deprecated: Assign Knob mode to V-Pot, Single
                case DawControlMessage.ChVSel:

                // Deprecated: Assign Knob mode to V-Pot
                case DawControlMessage.ChVPot:

                // Select a different track
                case DawControlMessage.Select:

                // The knob or fader was touched.
                case DawControlMessage.Touched:

                // Fader is to be reset.
                case DawControlMessage.FaderToZero:

                // Fader is to be moved.
                case DawControlMessage.Fader:

                // Trigger all tracks record ready, or record auto.
                case DawControlMessage.RecRdyAll:

                // All faders and pan knobs are to be reset.
                case DawControlMessage.AllFaderToZero:

                // All the selected faders are to be reset.
                case DawControlMessage.SelFadersToZero:

                    port = OutgoingMessagePortBehaviour.StraightThrough;
                    break;

                case DawControlMessage.EdShift:

                    port = dawType == DawType.Logic ? OutgoingMessagePortBehaviour.SendTo2And3 : OutgoingMessagePortBehaviour.SendOnFirstPortIfUnconnectedToDawElsePassThrough;

                    break;

                default:

                    // Everything else is processed on the first port only
                    port = OutgoingMessagePortBehaviour.SendOnFirstPort;
                    break;
            }

            return port;
        }

        public static IncomingMessagePortBehaviour GetIncomingPortBehaviour(DawType dawType, DawControlMessage message)
        {
            // True unless Logic Pro
            var requireFanout = dawType != DawType.Logic;

            IncomingMessagePortBehaviour response;

            switch (message)
            {
                // Left Meter and V-Pot LED
                case DawControlMessage.MetersLeft:

                // Right Meter and V-Pot LED
                case DawControlMessage.MetersRight:

                // Channel name received.
                case DawControlMessage.ChName:

                // Channel scribble readback
                case DawControlMessage.ChScrib:

                // Left Meter.
                case DawControlMessage.MeterPeakHoldLeft:

                // Right Meter.
                case DawControlMessage.MeterPeakHoldRight:

                // Show overload indicator of left Meter.
                case DawControlMessage.MeterOverloadLeft:

                // Show overload indicator of right Meter.
                case DawControlMessage.MeterOverloadRight:

                // Set LED ring dot absolute single knob
                case DawControlMessage.ChVPotLed:

                    response = IncomingMessagePortBehaviour.StraightThrough;

                    break;

                default:

                    var port = GetOutgoingPortBehaviour(dawType, message);
                    if (requireFanout && port == OutgoingMessagePortBehaviour.SendOnFirstPort)
                    {
                        response = IncomingMessagePortBehaviour.FirstPortUpdatesAll;
                    }
                    else
                    {
                        response = IncomingMessagePortBehaviour.StraightThrough;
                    }

                    break;
            }

            return response;
        }
    }
}
