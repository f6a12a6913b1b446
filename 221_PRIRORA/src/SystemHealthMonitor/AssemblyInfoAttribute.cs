/*
 * Declares an attribute that takes one string and stores nothing.
 */
namespace PRIRORA.SystemHealthMonitor {
    class AssemblyInfoAttribute : System.Attribute {
        public AssemblyInfoAttribute(string str) {
            
        }

    }

}
