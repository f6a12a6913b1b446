/*
 * Declares an attribute that takes a string argument and discards it.
 */
using System;

namespace BulkIO.GenericControl
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
