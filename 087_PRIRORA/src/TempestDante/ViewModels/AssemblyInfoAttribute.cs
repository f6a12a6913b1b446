/*
 * Attribute taking a string whose constructor discards it, storing nothing.
 */
using System;

namespace TempestDante.ViewModels
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
