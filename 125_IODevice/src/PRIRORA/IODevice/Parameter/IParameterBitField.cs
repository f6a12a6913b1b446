using System;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Parameter
{
    /// <summary>
    /// Interface to define a bitmask atop of the regular device profilable.  A device implementing this
    /// is able to control several objects with a single bitfield (e.g. meters) and aggregate state.
    /// <remarks>
    /// This interface doesn't need to explicitly extend IProfilable because all writers that use this interface
    /// also extend ILabels, which extends IProfilable.  This is enforced by the adherence to <see cref="IODevice.Meter">Meter</see>.
    /// </remarks>
    /// </summary>
    public interface IParameterBitField : IHostsDeviceParameters
    {
        /// <summary>
        /// Get the collection of profilables that refer to this aggregated state
        /// </summary>
        /// <remarks>
        /// The client/host for this driver will reference this parameter to *uniquely* identify control change
        /// requests arriving.
        /// </remarks>
        DeviceParameter[] DeviceParameters { get; }

        /// <summary>
        /// Get value for a specific resource from this collection
        /// </summary>
        /// <param name="parameterIndex">Index of the resource to extract</param>
        /// <param name="parameterValue">Value at the given point</param>
        /// <returns>True if the value is retrieved without error; false otherwise</returns>
        /// <remarks>
        /// <paramref name="parameterValue"/> is expected to have been shifted so that *this* instance of the class
        /// controls the lower bits.  For example, if this profilable controls meter 2 at [6:4], then <paramref name="parameterValue"/> should contain
        /// [4:2]; this means that the driver has to retrieve the nth member of the set as given by parameterIndex and shift it into place.
        /// </remarks>
        bool GetParameterValue( ushort parameterIndex, out ushort parameterValue );

        /// <summary>
        /// Set state of a member resource identified by this profilable collection.
        /// </summary>
        /// <param name="parameterIndex">Index of the resource to set</param>
        /// <param name="value">The 16-bit value used to represent the required driver state.</param>
        /// <remarks>
        /// <paramref name="value"/> is expected to have been shifted so that *this* instance of the class
        /// controls the lower bits.  For example, if this profilable controls meter 2 at [6:4], then <paramref name="value"/> should contain
        /// [4:2]; this means that the driver has to retrieve the nth member of the set as given by parameterIndex and shift it into place.
        /// </remarks>
        bool SetParameterValue( ushort parameterIndex, ushort value );
    }
}
