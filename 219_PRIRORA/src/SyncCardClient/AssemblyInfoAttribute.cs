/*
 * Declares an attribute that takes one string and keeps nothing of it.
 */
#region using
using System;
#endregion

namespace SyncCardClient
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
