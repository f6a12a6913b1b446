using System;
using PRIRORA.WelveZo;

namespace PRIRORA.BlacklightIIBridge
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
