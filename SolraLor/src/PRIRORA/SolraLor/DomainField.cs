namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The fields of a <see cref="DomainName"/>, numbered from the host down as its parts are
    /// ('host.subhost.slot.name[.component]'), so that field n is the name's part n.
    /// <see cref="HostType"/> and <see cref="ClassName"/> are named by the display names that hide
    /// them; a name's text holds neither, so neither is part of a name.
    /// </summary>
    public enum DomainField
    {
        None = 0,
        HostName = 1,
        SubHost = 2,
        Slot = 3,
        IO = 4,
        Component = 5,
        HostType = 6,
        ClassName = 7,
    }
}
