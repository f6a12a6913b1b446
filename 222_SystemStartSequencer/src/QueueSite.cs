/*
 * Values for ProcessBitness; NotSet is zero, the enum default.
 */
namespace SystemStartSequencer
{
    public enum QueueSite
    {
        NotSet = 0,
        Bit32 = 1,
        Bit64 = 2
    }
}
