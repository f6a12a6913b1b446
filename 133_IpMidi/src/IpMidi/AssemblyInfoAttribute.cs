/*
 * Declares a custom attribute that takes one string argument, which the constructor accepts but
 * never stores.
 */
using System;

namespace IpMidi
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
