/*
 * Defines a delta-control parameter identifier that adds no members of its own and only forwards
 * its type and index to the DeviceParameterId constructor.
 */
using System;
using PRIRORA.NetworkTypes.OSC;
using Sys = System;
namespace PRIRORA.OscControl
{
    ///-----------------------------------------------------------------------------
    /// <summary>
    ///  <c>DeltaParameterId</c> represents a ParameterId for a delta control
    /// </summary>
    ///-----------------------------------------------------------------------------
    public class DeltaParameterId : DeviceParameterId
    {
        /// <summary>
        /// Does nothing beyond the base constructor call, so both arguments reach DeviceParameterId
        /// unchanged.
        /// </summary>
        public DeltaParameterId(ParameterType type, Int32 index)
            : base (type, index)
        {
        }
    }
}
