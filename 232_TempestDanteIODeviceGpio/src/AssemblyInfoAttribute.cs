/*
 * Declares an attribute whose constructor takes a string and stores nothing.
 */
using System;

namespace PRIRORA.TempestDante.IODevice.Gpio
{
    internal class AssemblyInfoAttribute : Attribute 
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
