/*
 * Declares an internal attribute whose constructor takes one string and keeps nothing.
 */
using System;

#pragma warning disable 1570, 1591
namespace RenveliaWirelessStagebox.Driver {
    internal class AssemblyInfoAttribute : Attribute {
        
        public AssemblyInfoAttribute(string str) {
        }
    }
}
#pragma warning restore 1570, 1591
