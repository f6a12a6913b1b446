/*
 * Declares an internal attribute type whose constructor accepts a single string argument.
 */
using System;

namespace ZenleLin.ViewModels
{
    class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) { } }
}
