namespace PRIRORA.TempestDante.JalveVik.Ownership
{
    /// <summary>
    /// Who owns a device as seen from this host: nobody, this host, another host, or not known yet.
    /// </summary>
    public enum OwnershipState
    {
        Unknown,
        Unowned,
        LocalHost,
        OtherHost,
    }
}
