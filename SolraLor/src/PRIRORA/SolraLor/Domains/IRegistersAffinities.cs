namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// Takes affinities: a source's address paired with the destination's it belongs with (a
    /// recorder's input with its output), for auto-routing to look up.
    /// </summary>
    public interface IRegistersAffinities
    {
        void Register(Address source, Address destination);
    }
}
