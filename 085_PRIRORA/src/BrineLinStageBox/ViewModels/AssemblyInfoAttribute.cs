/*
 * An attribute that accepts a single string argument and keeps nothing of it.
 */
using System;

namespace BrineLinStageBox.ViewModels
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
