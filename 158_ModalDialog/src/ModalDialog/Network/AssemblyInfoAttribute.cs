/*
 * Declares an assembly attribute whose constructor discards its string, and applies it once here.
 */
using System;
using System.Runtime.CompilerServices;

using PRIRORA.ModalDialogLib.Network;

[assembly: AssemblyInfoAttribute("ModalDialog Configuration")]
// ReSharper disable once CheckNamespace
namespace PRIRORA.ModalDialogLib.Network {
    class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) { }
    }
}
