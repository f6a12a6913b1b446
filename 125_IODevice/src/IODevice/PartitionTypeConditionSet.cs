using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    /// <summary>Typed parameter factory lookup whose factories are not supported.</summary>
    abstract class PartitionTypeConditionSet<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
    {
        /// <summary>Prevents external access. Infrastructure only!</summary>
        protected PartitionTypeConditionSet()
        {
        }

        /// <summary>Gets the mapping between enumeration constants and parameter factory types.</summary>
        protected internal override Dictionary<TEnum, Type> ParameterFactories
        {
            // Throws on every read rather than returning an empty dictionary, so a subclass that
            // does not override it fails at first use.
            get { throw new NotSupportedException(); }
        }
    }
}
