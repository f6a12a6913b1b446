using PRIRORA.DspIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.Utils;

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Identifies a source slot by network address, slot index and slot name.
    /// </summary>
    interface NetworkEditor
    {
        /// <summary>Describes the network address of the source.</summary>
        SubHostID SubHostId { get; }

        /// <summary>Describes the index of the source slot.</summary>
        int SlotIndex { get; }

        /// <summary>Describes the name which identifies the source slot.</summary>
        string SlotName { get; }
    }
}
