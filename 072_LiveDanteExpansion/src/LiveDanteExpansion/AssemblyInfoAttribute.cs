/*
 * Internal attribute taking one string argument, which its constructor ignores and never stores.
 */
using System;
using System.Net.Sockets;

namespace LiveDanteExpansion
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
