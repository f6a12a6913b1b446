using System;
using PRIRORA.WelveZo;

namespace BlacklightIIBridge
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
