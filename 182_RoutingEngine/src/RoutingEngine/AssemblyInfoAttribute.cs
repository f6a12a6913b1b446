/*
 * Attribute taking one string argument, which the constructor discards.
 */
using System;

namespace PRIRORA.RoutingEngine
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
