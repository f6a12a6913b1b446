namespace PRIRORA.SolraLor.AllowedDevices
{
    /// <summary>
    /// The kind of a device channel as the allowed devices list names it.
    /// </summary>
    public enum RestrictedChannelType
    {
        Unknown,
        Audio,
        Rensavia,
        Gpi,
    }
}
