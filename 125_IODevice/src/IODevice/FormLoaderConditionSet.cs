using System;
using System.Collections.Generic;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    /// <summary>Base class whose device IO collections are not supported.</summary>
    abstract class FormLoaderConditionSet : IHasDeviceIO 
    {
        /// <summary>Prevents external instantiation. Infrastructure only!</summary>
        protected FormLoaderConditionSet()
        {
        }

        /// <summary>Gets the device IO collections.</summary>
        public IEnumerable<DeviceIOCollection> DeviceIOCollections
        {
            // Enumerating callers always fail here, not when iterating; the getter throws before
            // any sequence is produced, so no empty collection is ever returned.
            get { throw new NotSupportedException(); }
        }
    }
}
