/*
 * Attribute taking one string that its constructor discards unstored.
 */
using System;

namespace SB_16_12.ViewModels
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
