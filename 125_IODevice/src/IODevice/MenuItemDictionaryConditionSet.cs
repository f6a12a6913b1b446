using System;

using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice
{
    /// <summary>Parameter factory that does not support building parameters.</summary>
    abstract class MenuItemDictionaryConditionSet : ParameterFactory
    {
        /// <summary>Prevents external instantiation. Infrastructure only!</summary>
        protected MenuItemDictionaryConditionSet()
        {
        }

        /// <summary>Not supported.</summary>
        protected override DeviceParameter Build(ParameterContext context, Object[] behaviours)
        {
            // Sealing off Build means any factory deriving from this class fails on first
            // parameter construction unless it overrides Build again.
            throw new NotSupportedException();
        }
    }
}
