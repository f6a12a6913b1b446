/*
 * Abstract ParameterFactory subclass whose Build override ignores its arguments and always throws
 * NotSupportedException, so it never returns a DeviceParameter.
 */
using System;

using PRIRORA.IODevice.Parameter;


namespace PRIRORA.IODevice.Control
{
    // class ParameterFactoryPlaceholder

    internal abstract class ParameterFactoryPlaceholder : ParameterFactory
    {
        protected ParameterFactoryPlaceholder()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            throw new NotSupportedException();
        }
    }
}
