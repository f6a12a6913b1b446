using System;

namespace PRIRORA.WelveZo.Annotations
{
    /// <summary>
    /// Marks a parameter whose states are addressed by ownership domain.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DereferencedByOwnershipDomainAttribute : Attribute
    {
        private readonly bool m_value;

        public DereferencedByOwnershipDomainAttribute(bool value)
        {
            m_value = value;
        }

        public bool IsDereferencedByOwnershipDomain
        {
            get { return m_value; }
        }
    }
}
