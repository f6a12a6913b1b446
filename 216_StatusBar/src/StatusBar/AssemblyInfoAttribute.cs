/*
 * Attribute taking one string, which the constructor does not store.
 */
namespace PRIRORA.StatusBarLib {
    internal class AssemblyInfoAttribute : System.Attribute {
        public AssemblyInfoAttribute(string str) {
        }
    }
}
