/*
 * Immutable description of one device parameter, with a display legend and an LED colour attached.
 * Equality and hashing use only the device type and parameter id. Two instances that differ only
 * in legend or colour therefore count as equal and collide as dictionary keys.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;

namespace AudioServer
{
    /// <summary>
    /// Specifies the tile and button to be used in a Soundboard formula function.
    /// </summary>
    class DockingPaneInfo : IEquatable<DockingPaneInfo>
    {
        readonly OscDeviceType deviceType;
        readonly DeviceParameterId parameterId;
        readonly string legend;
        readonly LedColourType colour;

        OscDeviceType DeviceType => deviceType;

        public DeviceParameterId ParameterId => parameterId;

        public string Legend => legend;

        public LedColourType Colour => colour;

        /// <summary>
        /// The legend and colour are optional and fall back to an empty string and the enum's
        /// default value.
        /// </summary>
        public DockingPaneInfo( OscDeviceType deviceType, DeviceParameterId parameterId, string legend = "", LedColourType colour = default( LedColourType ) )
        {
            this.deviceType = deviceType;
            this.parameterId = parameterId;
            this.legend = legend;
            this.colour = colour;
        }

        public bool Equals( DockingPaneInfo other )
        {
            if (other is null) return false;
            if (ReferenceEquals( this, other )) return true;

            // This two-argument call resolves to the static object.Equals. It returns true when
            // both ids are null, false when only one is null, and otherwise defers to the id's own
            // Equals.
            return DeviceType == other.DeviceType && Equals( ParameterId, other.ParameterId );
        }

        public override bool Equals( object obj )
        {
            if (obj is null) return false;
            if (ReferenceEquals( this, obj )) return true;
            if (obj.GetType() != GetType()) return false;

            return Equals( ( DockingPaneInfo )obj );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null parameter id contributes 0, which matches Equals treating two null ids as
                // equal. Legend and colour are left out so the hash agrees with Equals.
                return ( ( int )DeviceType * 397 ) ^ ( ParameterId != null ? ParameterId.GetHashCode() : 0 );
            }
        }
    }
}
