/*
 * Abstract connector base that leaves only the single-address InsertPane and QuoteOptions to
 * subclasses. The other members are fixed stubs: JoinAspect fails with null values,
 * UnregisterEditor and LoadControl return an empty string, and InsertPane(address, count) returns
 * an empty array whatever the count.
 */
#region Using Directives

using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Abstract base class for connectors
    /// </summary>
    internal abstract class ToolbarConverterRegistryTree : ViewEditorRegistryTree
    {
        public abstract UInt16 InsertPane(UInt32 address);

        public abstract UInt16 QuoteOptions(UInt32 address);

        public bool JoinAspect(string text, ushort count, AddinEventArgsRegistryTree arguments, out ushort[] values)
        {
            values = null;
            return false;
        }

        public string UnregisterEditor(ushort[] values)
        {
            return (String.Empty);
        }

        public ushort[] InsertPane(uint address, uint count)
        {
            return (new UInt16[0]);
        }

        public String LoadControl(uint address, uint count)
        {
            return (String.Empty);
        }
    }
}
