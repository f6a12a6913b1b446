/*
 * Custom attribute type whose constructor takes a single string argument.
 */
namespace XLightBridge.Driver
{
    using System;

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
