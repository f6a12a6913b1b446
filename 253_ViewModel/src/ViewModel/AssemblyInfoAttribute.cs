/*
 * Assembly-level marker attribute whose constructor accepts a string and discards it.
 */
using System;

namespace ViewModel
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
