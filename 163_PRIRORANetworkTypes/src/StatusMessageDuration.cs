/*
 * Choices for how long a status message lasts; the default value 0 is Persistent.
 */
namespace PRIRORA.NetworkTypes
{
    public enum StatusMessageDuration
    {
        Persistent,
        Short,
        Standard,
        Long
    }
}
