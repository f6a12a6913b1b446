using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Overrides the base behaviour to create input parameters that are instances of the transient
    /// <see cref="ComparisonDeviceParameter"/> type.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public sealed class ComparisonParameterFactory : ParameterFactory
    {
        internal ComparisonParameterFactory()
        {
        }

        /// <summary>
        /// Behaviours are ignored; every parameter this factory builds is a
        /// ComparisonDeviceParameter.
        /// </summary>
        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            return new ComparisonDeviceParameter(context);
        }
    }
}
