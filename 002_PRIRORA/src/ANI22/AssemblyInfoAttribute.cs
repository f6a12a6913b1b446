/*
 * Defines an attribute that accepts one string argument and keeps nothing from it.
 */
using System;

using PRIRORA.IODevice;

namespace ANI22 {
    class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) { }
    }
}
