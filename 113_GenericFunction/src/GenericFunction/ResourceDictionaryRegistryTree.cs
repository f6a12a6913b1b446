/*
 * Declares three operations on a FileSiteRegistryTree; two also take an index plus either a
 * memento or an addin list, matching ClientEventArgsRegistryTree's parameter shapes.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System.Collections.Generic;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  public interface ResourceDictionaryRegistryTree
  {
    #region General

    void TestStream(FileSiteRegistryTree fileSite);

    void DetachBookmark(
      FileSiteRegistryTree fileSite,
      int index,
      SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

    void JoinAspect(FileSiteRegistryTree fileSite, int index, List<AddinStackRegistryTree> addins);

    #endregion
  }
}
