/*
 * Declares an attribute that takes a string and ignores it.
 */
using System;

namespace MeterDataReceiverLib
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
