/*
 * Declares an internal attribute whose constructor accepts one string and keeps nothing.
 */
using System;

namespace PatchR.ViewModels
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
