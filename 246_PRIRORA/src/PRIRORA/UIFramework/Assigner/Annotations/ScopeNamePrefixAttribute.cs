/*
 * Attaches a name prefix to a class or struct. GenerateScope uses it as the whole prefix, and
 * ModifyScope appends it to the existing prefix.
 */
using System;

namespace PRIRORA.UIFramework.Assigner.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public class ScopeNamePrefixAttribute : Attribute
    {
        private readonly string m_value;

        public ScopeNamePrefixAttribute(string value)
        {
            m_value = value;
        }

        public string Value
        {
            get { return m_value; }
        }
    }
}
