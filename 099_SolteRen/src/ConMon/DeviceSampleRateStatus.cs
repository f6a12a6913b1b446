/*
 * Holds a device's sample rate status as read from a message body: the current rate, the rate the
 * device is changing to, the mode and the list of supported rates. The constructor reads
 * everything up front. The AvailableRates getter hands out a copy, so the stored array cannot be
 * changed from outside. ToString, Equals and GetHashCode all use the same values, including every
 * available rate in its stored order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.ConMon
{
    unsafe public class DeviceSampleRateStatus : IEquatable<DeviceSampleRateStatus>
    {
        private uint m_currentRate;
        private uint m_newRate;
        private DeviceSampleRateMode m_mode;
        private uint[] m_availableRates;        

        internal DeviceSampleRateStatus(conmon_message_body_t* body)
        {
            // A null body throws before any native getter is called.
            if (body == null) { throw new ArgumentNullException("body"); }
            
            this.m_currentRate = Module1.conmon_fenrovo_srate_get_current(body);
            this.m_newRate = Module1.conmon_fenrovo_srate_get_new(body);
            // The mode number is cast to the enum without checking that it names a member.
            this.m_mode = (DeviceSampleRateMode)Module1.conmon_fenrovo_srate_get_mode(body);

            uint numAvailable = Module1.conmon_fenrovo_srate_get_available_count(body);
            // A count of zero gives an empty array, never null, so the later Length checks and
            // foreach loops need no null checks.
            this.m_availableRates = new uint[numAvailable];

            for (uint index = 0; index < numAvailable; ++index)
            {
                // m_availableRates is a list of sample rates with no carried meaning as to the index being a
                //  particular rate index, the index here is simply for iteration
                this.m_availableRates[index] = Module1.conmon_fenrovo_srate_get_available(body, index);
            }
        }

        public uint CurrentRate
        {
            get { return this.m_currentRate; }
        }

        // A new sample rate will be returned only if the device is currently changing sample rate.
        public uint NewRate
        {
            get { return this.m_newRate; }
        }

        public DeviceSampleRateMode Mode
        {
            get { return this.m_mode; }
        }

        public uint[] AvailableRates
        {
            get { return (uint[])this.m_availableRates.Clone(); }
        }

        /// <summary>
        /// Example: current 48000, new 0 and the rates 44100 and 48000 give "[current: 48000][new:
        /// n/a][mode: &lt;mode name&gt;][supported: 44100, 48000]". The supported part is left out
        /// when no rates are listed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(128);

            builder.Append("[current: ").Append(this.m_currentRate).Append("]");

            uint newRate = this.m_newRate;
            if (newRate == 0)
            {
                builder.Append("[new: n/a]");
            }
            else
            {
                builder.Append("[new: ").Append(newRate).Append("]");
            }

            builder.Append("[mode: ").Append(this.m_mode).Append("]");

            if (this.m_availableRates.Length > 0)
            {
                builder.Append("[supported: ");

                // isFirst makes the comma appear only between rates, never before the first one.
                bool isFirst = true;
                foreach (uint rateValue in this.m_availableRates)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        builder.Append(", ");
                    }
                    builder.Append(rateValue);
                }
                builder.Append("]");
            }

            return builder.ToString();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(DeviceSampleRateStatus one, DeviceSampleRateStatus two)
        {
            // object.Equals handles null on either side before it calls the virtual Equals, so
            // null == null is true and null == instance is false.
            return object.Equals(one, two);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(DeviceSampleRateStatus one, DeviceSampleRateStatus two)
        {
            return !object.Equals(one, two);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals(DeviceSampleRateStatus other)
        {
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            // The runtime types must match exactly, so a derived instance never equals a base
            // instance, even when every value is the same.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            if (this.m_currentRate == other.m_currentRate && this.m_newRate == other.m_newRate && this.m_mode == other.m_mode)
            {
                uint[] otherAvailableRates = other.m_availableRates;
                uint[] myAvailableRates = this.m_availableRates;

                int count = myAvailableRates.Length;
                // Rates are compared by position, so the same rates in a different order count as
                // different.
                if (count != otherAvailableRates.Length) { return false; }

                for (int index = 0; index < count; ++index)
                {
                    if (myAvailableRates[index] != otherAvailableRates[index]) { return false; }
                }

                // Gets here if all conditions are true
                return true;
            }

            // Gets here if any other condition above isn't true
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object obj)
        {
            // A null or differently typed obj becomes null through the as cast, and the typed
            // Equals returns false for null.
            return Equals(obj as DeviceSampleRateStatus);
        }

        public override int GetHashCode()
        {
            // The hash starts at 17 × 31 = 527 plus the current rate's hash, then folds in each
            // later value as value + hash × 31. Int overflow wraps in the default unchecked
            // context. Hashing the same fields in the same order as Equals keeps equal objects
            // hashing alike.
            int hash = this.m_currentRate.GetHashCode() + 527;
            hash = this.m_newRate.GetHashCode() + hash * 31;
            hash = this.m_mode.GetHashCode() + hash * 31;
            foreach (uint value in this.m_availableRates)
            {
                hash = value.GetHashCode() + hash * 31;
            }
            return hash;
        }
    }
}
