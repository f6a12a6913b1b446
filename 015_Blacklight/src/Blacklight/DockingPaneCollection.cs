/*
 * Abstract base for ISpecifiesConfiguredDeviceTypes: subclasses supply the change event, while
 * reading DeviceTypeByPortNumber through the interface always throws NotSupportedException.
 */
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;

namespace Blacklight
{
    internal abstract class DockingPaneCollection : ISpecifiesConfiguredDeviceTypes
    {
        public abstract event EventHandler DeviceTypesByPortNumberChanged;

        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber {
            get {
                throw new NotSupportedException();
            }
        }
    }
}
