/*
 * Modes for firing a snapshot: instantly or as a crossfade.
 */
namespace PRIRORA.AudioServer.Snapshots
{
    public enum FireMode
    {
        InstantFire,
        CrossfadeFire
    }
}
