/*
 * Declares one settable PathInfoRegistryTree property named LinkedPartner.
 */
namespace PRIRORA.GenericFunctionLib
{
  public interface ServerEditorRegistryTree
  {
    #region Public Properties

    PathInfoRegistryTree LinkedPartner { get; set; }

    #endregion
  }
}
