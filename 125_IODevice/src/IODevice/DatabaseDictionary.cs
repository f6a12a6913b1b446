/*
 * Two attributes: an abstract one whose subclasses produce a DecibelRange through LoadMenuItem,
 * and DatabaseConverter, which records a Type given at construction.
 */
using System;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    [AttributeUsage(AttributeTargets.All)]
    public abstract class DatabaseDictionary : Attribute
    {
        public abstract DecibelRange LoadMenuItem();
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DatabaseConverter : Attribute
    {
        private readonly Type m_factoryType;

        public DatabaseConverter(Type factoryType)
        {
            m_factoryType = factoryType;
        }

        public Type FactoryType
        {
            get { return m_factoryType; }
        }
    }
}
