/*
 * Abstract ParameterFactory whose Build override throws NotSupportedException for any context and
 * behaviours, so it yields no DeviceParameter unless overridden.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice
{
    internal abstract class ToolboxTypeMethodTree : ParameterFactory
    {
        protected ToolboxTypeMethodTree()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            throw new NotSupportedException();
        }
    }
}
