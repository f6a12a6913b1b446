namespace PRIRORA.ConfigImportExport
{
    /// <summary>
    /// A path collection that configuration export reads from (253's
    /// BackingDataPathCollectionViewModel, the stored configuration). Written from its callers
    /// (IManagesPathConfigurations), issue 84.
    /// </summary>
    public interface IExportsPathConfigurations
    {
    }
}
