/*
 * Holds a device type, a parameter id, a legend and an LED colour, all fixed at construction.
 * Equality and hashing use only the device type and parameter id, so two entries that differ only
 * in legend or colour count as equal.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;

namespace AudioServer
{
    internal class RegistryList : IEquatable<RegistryList>
    {
        readonly OscDeviceType deviceType;
        readonly DeviceParameterId parameterId;

        readonly string legend;
        readonly LedColourType colour;

        /// <summary>
        /// Legend defaults to an empty string and colour to the type's default value.
        /// </summary>
        public RegistryList(OscDeviceType deviceType, DeviceParameterId parameterId, string legend = "", LedColourType colour = default(LedColourType))
        {
            this.deviceType = deviceType;
            this.parameterId = parameterId;
            this.legend = legend;
            this.colour = colour;
        }

        /// <summary>
        /// Private, so callers cannot read the device type.
        /// </summary>
        OscDeviceType DeviceType
        {
            get { return deviceType; }
        }

        public DeviceParameterId ParameterId
        {
            get { return parameterId; }
        }

        public string Legend
        {
            get { return legend; }
        }

        public LedColourType Colour
        {
            get { return colour; }
        }

        public bool Equals(RegistryList other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Static object.Equals treats two null parameter ids as equal and avoids calling
            // through a null.
            return DeviceType == other.DeviceType && Equals(ParameterId, other.ParameterId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            // Requires an exact runtime type match, so a derived instance never equals a base one
            // here.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            
            return Equals((RegistryList) obj);
        }

        public override int GetHashCode()
        {
            // A null parameter id adds 0, so if the device type casts to 2, the hash is 794.
            return ((int) DeviceType * 397) ^ (ParameterId != null ? ParameterId.GetHashCode() : 0);
        }
    }
}
