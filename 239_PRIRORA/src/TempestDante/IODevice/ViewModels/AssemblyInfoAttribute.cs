/*
 * Declares an attribute taking one string argument, which its constructor discards.
 */
using System;

namespace TempestDante.IODevice.ViewModels
{
    internal class AssemblyInfoAttribute : Attribute
    {
        // ReSharper disable once UnusedParameter.Local
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
