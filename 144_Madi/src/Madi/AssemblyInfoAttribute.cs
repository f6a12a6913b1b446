/*
 * Declares an internal attribute whose constructor takes a string and neither stores nor uses it.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Madi
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
