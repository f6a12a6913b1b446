/*
 * Defines a custom attribute that takes one string argument.
 */
using System;

namespace GUIFramework.Assigner
{
    class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The argument is not stored, so the attribute carries no data.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
