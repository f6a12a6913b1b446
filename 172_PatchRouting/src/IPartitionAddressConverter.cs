/*
 * Declares a two-way conversion between an Address and a partition, exposes the partition names,
 * and reports failures through an error string.
 */
using PRIRORA.SolraLor;

namespace PatchRouting
{
    interface IPartitionAddressConverter
    {
        string[] PartitionNames { get; }
        PartitionInfoOutlineAttribute AddressToPartition(Address address, out string error);
        Address? PartitionToAddress(PartitionInfoOutlineAttribute partition, out string error);
    }
}
