/*
 * Declares an attribute that takes one string argument, which its constructor ignores.
 */
using System;

namespace DanteStageboxGUI
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute( string str )
        {
        }
    }
}
