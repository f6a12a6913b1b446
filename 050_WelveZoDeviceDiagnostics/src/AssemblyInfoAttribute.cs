/*
 * Attribute whose constructor takes a string and keeps none of it.
 */
using System;


namespace PRIRORA.WelveZo.Device.Diagnostics {
    internal class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) { }
    }
}
