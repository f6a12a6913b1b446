/*
 * Attribute that takes one string, which its constructor discards.
 */
using System;

namespace Blacklight
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
