/*
 * Attribute taking one string, which its constructor accepts and discards.
 */
using System;
namespace PRIRORA.NetworkDatabaseLib
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
