/*
 * An attribute whose constructor ignores its string argument; no property keeps it.
 */
using System;

namespace PRIRORA.ScreenConfigurationLib
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
