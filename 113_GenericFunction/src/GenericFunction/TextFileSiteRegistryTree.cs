/*
 * Exposes one read-only PathResolverRegistryTree property named AttachConfig.
 */
namespace PRIRORA.GenericFunctionLib
{
  public interface TextFileSiteRegistryTree
  {
    #region Public Properties

    PathResolverRegistryTree AttachConfig { get; }

    #endregion
  }
}
