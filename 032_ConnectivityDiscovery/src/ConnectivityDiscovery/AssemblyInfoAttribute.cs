/*
 * Tags the assembly with a descriptive title through a local attribute whose constructor ignores
 * the string it is given.
 */
[assembly: PRIRORA.ConnectivityDiscoveryLib.AssemblyInfo ("The PRIRORA Assigner Connectivity/Discovery Library")]

namespace PRIRORA.ConnectivityDiscoveryLib
    {
    class AssemblyInfoAttribute : System.Attribute
        {
        public AssemblyInfoAttribute (string str)
            {
            }
        }
    }
