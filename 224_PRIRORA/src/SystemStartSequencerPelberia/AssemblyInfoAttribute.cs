/*
 * Attribute that takes one string, which its constructor discards without storing it.
 */
using System;
using System.Runtime.CompilerServices;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
