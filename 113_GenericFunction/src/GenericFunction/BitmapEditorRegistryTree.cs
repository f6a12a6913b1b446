/*
 * Declares a two-method contract keyed by regularity, index, AutoSection and TransitionStyle; one
 * method also takes a ContextListRegistryTree, the other a double.
 */
namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  public interface BitmapEditorRegistryTree
  {
    #region General

    /// <summary>
    /// ContextListRegistryTree.ChangeCommand takes a BitmapEditorRegistryTree in turn, so these two
    /// interfaces refer to each other.
    /// </summary>
    void UnregisterEditor(
      AssignerRegularity regularity,
      int index,
      AutoSection section,
      ContextListRegistryTree contextList,
      TransitionStyle style);

    void InsertPane(
      AssignerRegularity regularity,
      int index,
      AutoSection section,
      TransitionStyle style,
      double value);

    #endregion
  }
}
