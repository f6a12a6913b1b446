using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// Value of <see cref="DawIoDataValue.LedRing"/>.
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class DawLedRingValueEventArgs : ValueEventArgs
    {
        // The single module logger instance.
        // We don't use a static instance in ValueEventArgs to avoid using Severity in that assembly.
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DawLedRiingValueEventArgs");

        /// <summary>
        /// Raw byte from the DAW: bits 0-3 are the LED value, bits 4-5 the ring mode, bit 6 the
        /// centre LED, and bit 7 is unused. For example, 0x56 decodes to BoostCut, value 6, centre
        /// on.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly int m_ledRingValue;

        public int CombinedLedRingValue { get { return m_ledRingValue; } }

        /// <summary>
        /// Member order must match the value of bits 4-5: SingleDot 0, BoostCut 1, Wrap 2, Spread
        /// 3.
        /// </summary>
        public enum LedRingMode : byte
        {
            SingleDot,
            BoostCut,
            Wrap,
            Spread
        }

        public LedRingMode LedMode { get { return (LedRingMode)(byte)((CombinedLedRingValue & 0x30) >> 4); } }

        // The value on 1-11.
        // This value can be 0 when the ring is in off state, or out-of-range.
        public int LedValue { get { return CombinedLedRingValue & 0x0F; } }

        public bool CentreLedState { get { return (CombinedLedRingValue & 0x40) != 0; } }

        /// <summary>
        /// Raw value 0 means all LEDs off, SingleDot mode and the centre LED off.
        /// </summary>
        public static readonly DawLedRingValueEventArgs Off = new DawLedRingValueEventArgs(0);

        public DawLedRingValueEventArgs(int ledRingValue)
        {
            m_ledRingValue = ledRingValue;
        }

        /// <summary>
        /// Default constructor required for protobuf serialization
        /// </summary>
        public DawLedRingValueEventArgs()
        {
        }

        public override string ToString()
        {
            return base.ToString() + @" " + CombinedLedRingValue;
        }

        public override string ToDisplayString()
        {
            // A value of 0x56 shows as "0x56", and values above 0xFF print more than two digits.
            return string.Format("0x{0:X2}", CombinedLedRingValue);
        }

        /// <summary>
        /// Converts the single raw byte into individual true/false states for the 11 relevant LEDs
        /// <para>
        /// The first model is not implemented, added for completeness.
        /// Bit 0-3 define the LED (a-k, values 1-11) or the display (5..0), all other values define "All LEDs off".
        /// Bit 4-5 define the pattern in which the LEDs should be displayed (see LedMode)
        ///   - 1st model: modes 0-2 are the same as 2nd model mode 0, 3 has no definition
        /// Bit 6 defines the center LED as on or off
        /// Bit 7 is unused
        /// </para>
        /// </summary>
        /// <returns>List of boolean values. [0] = LED 1, [1] = LED 2, ...</returns>
        public List<bool> GetIndividualLedStates()
        {
            List<bool> retval = new List<bool>(11);
            LedRingMode ledMode = LedMode;
            int ledValue = LedValue;      // The value on 1-11. 0 = all LEDs off
            // LED numbers are 1-based, and the list always holds eleven entries.
            for (int led = 1; led <= 11; led++)
            {
                bool state;
                if (ledValue == 0 || ledValue > 11)
                {
                    // If the LED value is "off" then all LEDs are off
                    state = false;
                } 
                else
                {
                    // In every other case, we need to know the ring mode to understand the state of this LED
                    switch (ledMode)
                    {
                        case LedRingMode.SingleDot:
                            state = ledValue == led;
                            break;

                        case LedRingMode.BoostCut:
                            // Value 3 lights LEDs 3-6 (cut) and value 9 lights LEDs 6-9 (boost),
                            // so LED 6 is lit for any non-zero value.
                            if (ledValue <= 6)
                            {
                                // For 1-6 count upwards from the value given to 6
                                state = led >= ledValue && led <= 6;
                            }
                            else
                            {
                                // For 7-11 count upwards from 6 to the value given
                                state = led >= 6 && led <= ledValue;
                            }
                            
                            break;

                        case LedRingMode.Wrap:
                            // Value 4 lights LEDs 1-4.
                            state = ledValue >= led;
                            break;

                        case LedRingMode.Spread:
                            // Centred on LED 6 with integer halving: value 5 lights LEDs 4-8,
                            // value 1 lights only LED 6, and value 11 lights all eleven.
                            state = Math.Abs(led - 6) <= ledValue / 2;
                            break;

                        default:
                            s_trace.TraceEvent(TraceEventType.Error, 0, "GetIndividualLedStates: Unsupported LedRingMode {0}.", ledMode);
                            state = false;
                            break;
                    }
                }
                retval.Add(state);
            }
            return retval;
        }

        public bool Equals(DawLedRingValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            // The exact type match keeps a derived instance from equalling a base one.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Compares the raw value, so values that differ only in bit 7 are unequal even though
            // they decode alike.
            return CombinedLedRingValue.Equals(other.CombinedLedRingValue);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            return Equals(obj as DawLedRingValueEventArgs);
        }

        public override int GetHashCode()
        {
            return CombinedLedRingValue.GetHashCode();
        }
    }
}
