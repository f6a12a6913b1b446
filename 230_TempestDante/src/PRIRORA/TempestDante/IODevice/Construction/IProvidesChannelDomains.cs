/*
 * Exposes one Io value and an array of Component values.
 */
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public interface IProvidesChannelDomains
    {
        Io Io { get; }

        Component[] Components { get; }
    }
}
