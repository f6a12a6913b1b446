/*
 * Declares an attribute whose constructor takes a single string.
 */
using System;
using System.Runtime.CompilerServices;

namespace XLightBridge.ViewModels
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
