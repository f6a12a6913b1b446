namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// How a client holds a domain: as its owner or as a guest.
    /// </summary>
    public enum OwnerLevel
    {
        Owner,
        Guest,
    }
}
