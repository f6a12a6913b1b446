/*
 * An attribute whose constructor accepts one string and keeps no state from it.
 */
using System;

namespace NativeInterop.CfgMgr32
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
