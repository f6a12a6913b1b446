namespace PRIRORA.SolraLor
{
    /// <summary>
    /// How far an <see cref="Address"/> is qualified: the deepest of its fields that is set. Each
    /// level nests the ones below it, so the values order from the whole network (FullyMasked)
    /// down to a single component.
    /// </summary>
    public enum AddressQualification
    {
        FullyMasked = 0,
        HostID = 1,
        SubHost = 2,
        Slot = 3,
        IO = 4,
        Component = 5,
    }
}
