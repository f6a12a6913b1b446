/*
 * Marks a property with a single name string, which is set once in the constructor and read back
 * through Name.
 */
using System;

namespace PRIRORA.UIFramework.Assigner.Annotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AssignerFunctionNameAttribute : Attribute
    {
        private readonly string m_name;

        public AssignerFunctionNameAttribute(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }
}
