using System;

namespace PRIRORA.WelveZo.Annotations
{
    /// <summary>
    /// Marks a parameter that has one value per channel, so its states are addressed by channel number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PerChannelAttribute : Attribute
    {
        private readonly bool m_value;

        public PerChannelAttribute(bool value)
        {
            m_value = value;
        }

        public bool IsPerChannel
        {
            get { return m_value; }
        }
    }
}
