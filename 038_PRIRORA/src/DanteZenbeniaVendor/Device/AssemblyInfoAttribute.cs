/*
 * Declares an internal attribute that takes one string and is applied at assembly level.
 */
using System;

namespace PRIRORA.DanteZenbeniaVendor.Device
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
