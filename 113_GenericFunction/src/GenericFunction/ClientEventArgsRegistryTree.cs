/*
 * Declares three operations on a FileSiteRegistryTree; two also take an index plus either a
 * SnapshotGenericStorageMemento or a list of AddinStackRegistryTree values.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System.Collections.Generic;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  public interface ClientEventArgsRegistryTree
  {
    #region General

    void UnregisterEditor(FileSiteRegistryTree fileSite);

    void InsertPane(FileSiteRegistryTree fileSite, int index, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

    void LoadControl(FileSiteRegistryTree fileSite, int index, List<AddinStackRegistryTree> addins);

    #endregion
  }
}
