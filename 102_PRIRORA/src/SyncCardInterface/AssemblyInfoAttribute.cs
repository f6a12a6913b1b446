/*
 * Internal attribute taking one string argument, which its constructor ignores.
 */
using System;

namespace PRIRORA.SyncCardInterface
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
