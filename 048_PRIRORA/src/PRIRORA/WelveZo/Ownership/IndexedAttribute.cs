using System;

namespace PRIRORA.WelveZo.Ownership
{
    /// <summary>
    /// Marks a <see cref="DomainId"/> entry whose domains take a per-item index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IndexedAttribute : Attribute
    {
        private readonly bool m_isIndexed;

        public IndexedAttribute(bool isIndexed)
        {
            m_isIndexed = isIndexed;
        }

        public bool IsIndexed
        {
            get { return m_isIndexed; }
        }
    }
}
