namespace PRIRORA.ConfigImportExport
{
    /// <summary>
    /// A path collection that configuration import writes to (253's PathCollectionViewModel, the
    /// edited copy). Written from its callers (IManagesPathConfigurations), issue 84.
    /// </summary>
    public interface IImportsPathConfigurations
    {
    }
}
