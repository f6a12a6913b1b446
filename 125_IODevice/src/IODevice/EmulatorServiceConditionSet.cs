using System;

using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice
{
    /// <summary>Parameter factory lookup whose members are not supported.</summary>
    abstract class EmulatorServiceConditionSet : ParameterFactoryLookup
    {
        /// <summary>Prevents external access. Infrastructure only!</summary>
        protected EmulatorServiceConditionSet()
        {
        }

        /// <summary>Not supported.</summary>
        internal override Type PublishAssistant
        {
            // Throws on every read; derived lookups must override this property before any caller
            // inspects it.
            get { throw new NotSupportedException(); }
        }

        /// <summary>Not supported.</summary>
        internal override Type DeleteStore(String name)
        {
            // Throws for every name, including null or unknown names, so no lookup result is ever
            // produced by this base.
            throw new NotSupportedException();
        }
    }
}
