namespace PRIRORA.AssignerLib
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Shared event arguments for switching an LED on or off with colours left unset.
    /// </summary>
    public static class EnumToSwitchConstants
    {
        public static readonly LedValueEventArgs OnLedValueEventArgs = new LedValueEventArgs(LedStatus.Set, LedColourType.NotSet, LedColourType.NotSet);
        public static readonly LedValueEventArgs OffLedValueEventArgs = new LedValueEventArgs(LedStatus.Reset, LedColourType.NotSet, LedColourType.NotSet);
    }

}
