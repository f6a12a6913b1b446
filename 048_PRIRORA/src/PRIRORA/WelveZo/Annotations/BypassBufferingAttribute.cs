using System;

namespace PRIRORA.WelveZo.Annotations
{
    /// <summary>
    /// Marks a parameter whose changes are sent at once rather than held in the transmit buffer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class BypassBufferingAttribute : Attribute
    {
        private readonly bool m_value;

        public BypassBufferingAttribute(bool value)
        {
            m_value = value;
        }

        public bool ShouldBypassBuffering
        {
            get { return m_value; }
        }
    }
}
