using System;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Maps an entry of a device's own parameter enum onto the protocol <see cref="WelveZo.ParameterId"/>
    /// that carries it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ParameterIdAttribute : Attribute
    {
        private readonly ParameterId m_parameterId;

        public ParameterIdAttribute(ParameterId parameterId)
        {
            m_parameterId = parameterId;
        }

        public ParameterId ParameterId
        {
            get { return m_parameterId; }
        }
    }
}
