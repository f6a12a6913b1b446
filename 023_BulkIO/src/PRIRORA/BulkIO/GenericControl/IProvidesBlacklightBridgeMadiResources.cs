namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// The MADI resources of the Blacklight bridge ports (exported by Blacklight's I/O provider): the dual-domain
    /// MADI resources of each port, the port index as range index.
    /// </summary>
    public interface IProvidesBlacklightBridgeMadiResources : IProvidesDualDomainMadiResources
    {
    }
}
