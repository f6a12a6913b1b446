/*
 * An attribute whose constructor accepts a string but stores nothing.
 */
using System;

namespace GUIFramework.Assigner.Meters
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }

    }

}
