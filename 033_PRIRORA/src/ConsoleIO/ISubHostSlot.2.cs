/*
 * Describes a slot that belongs to a subhost, identified by that subhost's id, a numeric slot
 * index and a display name.
 */
using PRIRORA.Assigner.RoutingPlan;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.UtilsLib;
using SubHostID = PRIRORA.ConsoleIO.SubHostID;
using SubHostIdExtensions = PRIRORA.ConsoleIO.SubHostIdExtensions;

namespace ConsoleIO
{
    interface ISubHostSlot
    {
        SubHostID SubHostId { get; }

        int SlotIndex { get; }

        string SlotName { get; }
    }
}
