/*
 * Applies a custom attribute to the assembly, passing one string to its constructor.
 */
using System;

[assembly: MadiBridge.ViewModels.AssemblyInfo("Hello world!")]

namespace MadiBridge.ViewModels
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
