/*
 * Sets assembly-level metadata through System.Reflection attributes, including title, description,
 * product and version. It also marks the assembly as not visible to COM and declares an internal
 * attribute type that takes one string.
 */
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("PRIRORA Sigma SB-32/24 MADI RENSAVIA/EBU Line/Mic/Instrument Interface ViewModels")]
[assembly: AssemblyDescription("Companion Library to SigmaLib loaded by SigmaUI to drive UI elements within the Assigner")]
[assembly: AssemblyProduct("Sigma Studio Environment")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("5.2.29.57176")]

namespace SB_32_24.ViewModels
{
    using System;
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
