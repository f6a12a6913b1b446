/*
 * An attribute that accepts one string argument and keeps nothing from it.
 */
using System;

namespace PRIRORA.WelveZo.Device
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
