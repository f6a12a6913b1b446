/*
 * An attribute taking one string, which its constructor ignores and does not store.
 */
using System;

namespace RenveliaWirelessStagebox.ViewModels
{
    internal class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) {
        }
    }
}
