/*
 * A custom attribute whose constructor takes a string and keeps nothing.
 */
using System;

namespace SetupMenu.Controls.Live
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
