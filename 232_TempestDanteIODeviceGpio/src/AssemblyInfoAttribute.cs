using System;

namespace TempestDante.IODevice.Gpio
{
    internal class AssemblyInfoAttribute : Attribute 
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
