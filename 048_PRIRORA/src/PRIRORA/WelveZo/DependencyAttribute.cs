using System;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Marks a parameter whose value depends on another parameter's, so that the other is applied
    /// first. One mark per parameter depended on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        private readonly ParameterId m_parameterId;

        public DependencyAttribute(ParameterId parameterId)
        {
            m_parameterId = parameterId;
        }

        public ParameterId ParameterId
        {
            get { return m_parameterId; }
        }
    }
}
