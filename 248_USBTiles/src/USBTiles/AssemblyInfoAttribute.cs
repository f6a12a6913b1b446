/*
 * Defines an attribute taking one string, which its constructor discards.
 */
using System;


namespace USBTiles
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
