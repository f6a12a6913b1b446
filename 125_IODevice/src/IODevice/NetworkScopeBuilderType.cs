/*
 * Abstract ParameterFactory whose Build throws NotSupportedException for every context and
 * behaviour set; a subclass must override Build again to produce a parameter.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice.Control;
    using PRIRORA.IODevice.Parameter;
    using System;

    internal abstract class NetworkScopeBuilderType : ParameterFactory
    {
        protected NetworkScopeBuilderType()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            throw new NotSupportedException();
        }
    }
}
