namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// The MADI resources of the Live Dante Expansion (made by the builder function that
    /// DanteExpansionMadiResourcesBuilder is given): the dual-domain MADI resources of its one port range.
    /// </summary>
    public interface IProvidesDanteExpansionMadiResources : IProvidesDualDomainMadiResources
    {
    }
}
