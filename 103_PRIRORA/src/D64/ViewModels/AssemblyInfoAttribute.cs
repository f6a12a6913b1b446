/*
 * Defines an attribute class whose constructor accepts a single string argument.
 */
using System;

namespace D64.ViewModels
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
