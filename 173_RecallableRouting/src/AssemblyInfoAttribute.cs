/*
 * An attribute that accepts one string argument and discards it unread.
 */
using System;

#pragma warning disable 1591

namespace RecallableRouting
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
