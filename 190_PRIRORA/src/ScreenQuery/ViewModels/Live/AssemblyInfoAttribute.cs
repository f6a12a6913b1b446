/*
 * A marker attribute whose constructor takes a string and stores nothing.
 */
using System;

namespace ScreenQuery.ViewModels.Live
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
