/*
 * Declares an attribute whose constructor accepts one string and keeps nothing.
 */
namespace PRIRORA.SolraLor.NetworkClientServices {
    using System;
    class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) { }
    }
}
