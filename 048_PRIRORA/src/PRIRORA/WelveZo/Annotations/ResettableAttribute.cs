using System;

namespace PRIRORA.WelveZo.Annotations
{
    /// <summary>
    /// Marks a parameter that a device reset returns to its default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ResettableAttribute : Attribute
    {
        private readonly bool m_value;

        public ResettableAttribute(bool value)
        {
            m_value = value;
        }

        public bool IsResettable
        {
            get { return m_value; }
        }
    }
}
