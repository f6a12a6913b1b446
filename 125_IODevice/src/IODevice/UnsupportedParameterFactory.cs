/*
 * Base factory whose Build override throws NotSupportedException for any context and behaviours,
 * so every build request that reaches it fails.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice
{
    internal abstract class UnsupportedParameterFactory : ParameterFactory
    {
        protected UnsupportedParameterFactory() { }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            throw new NotSupportedException();
        }
    }
}
