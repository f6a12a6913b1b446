/*
 * Declares an attribute whose constructor accepts one string and keeps nothing.
 */
using System;

namespace PRIRORA.DanteBrineLinVendor.Device
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
