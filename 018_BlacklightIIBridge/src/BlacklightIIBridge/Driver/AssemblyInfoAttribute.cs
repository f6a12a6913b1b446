/*
 * Declares an internal attribute that accepts a string argument and keeps nothing from it.
 */
namespace BlacklightIIBridge.Driver {
    using System;

    internal class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(String str)
        {

        }
    }
}
