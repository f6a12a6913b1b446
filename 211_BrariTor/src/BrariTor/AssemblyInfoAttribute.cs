/*
 * Marker attribute that takes a version string and does nothing with it.
 */
using System;

namespace BrariTor
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string jenkinsVersionNumberString)
        {
            // Empty - constructor.
        }
    }
}
