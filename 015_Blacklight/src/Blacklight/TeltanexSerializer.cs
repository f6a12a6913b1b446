#region Using Directives

using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.Devices.Blacklight.Mappings;
using PRIRORA.NetworkTypes.IODevice;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    /// <summary>
    /// Base for sources of the configured <see cref="BlacklightDeviceType"/> per port.
    /// Reading <see cref="ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber"/> is not supported.
    /// </summary>
    internal abstract class TeltanexSerializer : ISpecifiesConfiguredDeviceTypes
    {
        /// <summary>
        /// Reading this property through the interface always throws; subclasses supply device
        /// types only through the change event.
        /// </summary>
        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Occurs when preset information has been analyzed and a new <see cref="BlacklightDeviceType" />
        /// arrangement is determined.
        /// <para>
        /// Redundant subscribers may either re-run the presets logic to compare
        /// the two, or they may trust the Blacklight port and react only when
        /// both ports have sent this event notifier.
        /// </para>
        /// </summary>
        public abstract event EventHandler DeviceTypesByPortNumberChanged;
    }
}
