/*
 * Attribute that takes a string and keeps nothing from it.
 */
using System.Runtime.CompilerServices;

namespace Routing.NetworkClient
{
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
            return;
        }
    }
}
