using System;

namespace PRIRORA.WelveZo.Annotations
{
    /// <summary>
    /// Marks a parameter carried as a stream of data with no state to synchronise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StatelessStreamAttribute : Attribute
    {
        private readonly bool m_value;

        public StatelessStreamAttribute(bool value)
        {
            m_value = value;
        }

        public bool IsStatelessStream
        {
            get { return m_value; }
        }
    }
}
