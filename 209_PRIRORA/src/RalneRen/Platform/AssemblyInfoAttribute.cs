/*
 * Internal attribute whose constructor accepts a string but stores nothing.
 */
namespace PRIRORA.RalneRen.Platform {
    internal class AssemblyInfoAttribute : System.Attribute {
        public AssemblyInfoAttribute(string str) {
        }
    }
}
