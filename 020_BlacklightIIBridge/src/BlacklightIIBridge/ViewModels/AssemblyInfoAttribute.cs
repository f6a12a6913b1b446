/*
 * Declares an attribute whose constructor takes a string and keeps no state from it.
 */
using System;

namespace BlacklightIIBridge.ViewModels
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
