/*
 * Declares an assembly-level attribute whose constructor takes one string and keeps nothing from
 * it.
 */
using System;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
