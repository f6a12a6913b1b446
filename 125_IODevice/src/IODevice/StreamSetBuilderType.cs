/*
 * Abstract ParameterFactoryLookup whose ClearCommand and IncreaseProcess both throw
 * NotSupportedException. ResourceManagerBuilderType reads ClearCommand while indexing lookups, so
 * such an instance would make that constructor throw.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice.Control;
    using System;

    internal abstract class StreamSetBuilderType : ParameterFactoryLookup
    {
        protected StreamSetBuilderType()
        {
        }

        internal override Type ClearCommand
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        internal override Type IncreaseProcess(string name)
        {
            throw new NotSupportedException();
        }
    }
}
