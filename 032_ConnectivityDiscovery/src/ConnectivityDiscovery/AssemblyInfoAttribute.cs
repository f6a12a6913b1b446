[assembly: ConnectivityDiscovery.AssemblyInfo ("The PRIRORA Assigner Connectivity/Discovery Library")]

namespace ConnectivityDiscovery
    {
    class AssemblyInfoAttribute : System.Attribute
        {
        public AssemblyInfoAttribute (string str)
            {
            }
        }
    }
