using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Gives the host that stands for this program on the network.
    /// </summary>
    public interface IProvidesLocalHost
    {
        Host LocalHost { get; }
    }
}
