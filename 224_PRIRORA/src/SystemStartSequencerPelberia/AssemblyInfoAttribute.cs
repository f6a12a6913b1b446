using System;
using System.Runtime.CompilerServices;

namespace SystemStartSequencerPelberia
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
