/*
 * An internal attribute that applies only to assemblies and is constructed with one string.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.SB_16_12
{
    [AttributeUsage(AttributeTargets.Assembly)]
    [ExcludeFromCodeCoverage]
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
