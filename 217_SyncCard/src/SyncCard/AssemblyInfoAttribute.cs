/*
 * Attribute taking one string, which the constructor discards, so it carries no data.
 */
using System;

namespace SyncCard
{
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
