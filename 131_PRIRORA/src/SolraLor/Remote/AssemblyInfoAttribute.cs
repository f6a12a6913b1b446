/*
 * Declares an internal attribute that holds no data, since its constructor ignores its string
 * argument.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace PRIRORA.SolraLor.Remote
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
