/*
 * Defines an attribute whose constructor takes a string but stores nothing.
 */
namespace A32
{
    using System;

    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        { }
    }
}
