using System;
using System.Runtime.CompilerServices;

using ModalDialog.Network;

[assembly: AssemblyInfoAttribute("ModalDialog Configuration")]
// ReSharper disable once CheckNamespace
namespace ModalDialog.Network {
    class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) { }
    }
}
