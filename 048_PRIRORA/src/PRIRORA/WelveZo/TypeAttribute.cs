using System;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// The type of value a parameter carries, or that a codec class encodes; codecs are matched to
    /// parameters through it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)]
    public sealed class TypeAttribute : Attribute
    {
        private readonly Type m_type;

        /// <summary>
        /// Some codecs pass a second flag; no code reads it, so it is not kept.
        /// </summary>
        public TypeAttribute(Type type, bool flag = false)
        {
            m_type = type;
        }

        public Type Type
        {
            get { return m_type; }
        }
    }
}
