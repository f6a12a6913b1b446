/*
 * Attribute holding a System.Type supplied at construction and exposed read-only as FactoryType;
 * the type is stored as given, without checks.
 */
using System;

namespace PRIRORA.IODevice
{
    [AttributeUsage(AttributeTargets.All)]
    public class FileContextServerLayout : Attribute
    {
        readonly Type m_factoryType;

        public FileContextServerLayout(Type factoryType)
        {
            m_factoryType = factoryType;
        }

        public Type FactoryType
        {
            get
            {
                return m_factoryType;
            }
        }
    }
}
