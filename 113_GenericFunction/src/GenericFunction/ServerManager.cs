/*
 * Exposes a read-write PartitionStream through LinkedPartner.
 */
namespace PRIRORA.GenericFunctionLib
{
    public interface ServerManager
    {
        PartitionStream LinkedPartner { get; set; }
    }
}
