/*
 * Declares an internal attribute whose constructor accepts a single string argument.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
