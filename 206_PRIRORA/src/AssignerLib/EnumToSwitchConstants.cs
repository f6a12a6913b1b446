/*
 * Provides two shared, read-only LED event argument instances, one for on and one for off, both
 * with colours left NotSet, which callers can reuse.
 */
namespace PRIRORA.AssignerLib
{
    using PRIRORA.NetworkTypes;

    public static class EnumToSwitchConstants
    {
        public static readonly LedValueEventArgs OnLedValueEventArgs = LedValueEventArgs.Create(LedStatus.On, LedColourType.NotSet, LedColourType.NotSet);
        public static readonly LedValueEventArgs OffLedValueEventArgs = LedValueEventArgs.Create(LedStatus.Off, LedColourType.NotSet, LedColourType.NotSet);
    }

}
