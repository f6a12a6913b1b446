/*
 * Marks a property with a fixed name string, which is set once in the constructor and read back
 * through Name.
 */
using System;

namespace PRIRORA.UIFramework.Assigner.Annotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AssignableComponentAttribute : Attribute
    {
        private readonly string m_name;

        public AssignableComponentAttribute(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }
}
