namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Something that stands at an address of the network, such as a domain.
    /// </summary>
    public interface IAddressed
    {
        Address Address { get; }
    }
}
