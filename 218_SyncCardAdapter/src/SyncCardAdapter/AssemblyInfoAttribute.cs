/*
 * Attribute that takes one string argument and stores nothing from it.
 */
using System;

namespace SyncCardAdapter
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
