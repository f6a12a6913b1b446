using System;

namespace PRIRORA.TempestDante.IODevice.Control
{
    /// <summary>
    /// Names the net parameter type that a device parameter class publishes its value as.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ParameterTypeAttribute : Attribute
    {
        public ParameterTypeAttribute(Type parameterType)
        {
            ParameterType = parameterType;
        }

        /// <summary>
        /// The net parameter type.
        /// </summary>
        public Type ParameterType { get; }
    }
}
