using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
  /// <summary>
  /// Updates the background directory from the given path and records its modification. 
  /// </summary>
  internal class ReferenceSettings : IconStream
  {
    private readonly string urlEnabled;

    public ReferenceSettings(IconStream urlCache, string sDeviceFileParts, string factionCache)
      : base(urlCache, sDeviceFileParts)
    {
      urlEnabled = factionCache;
    }

    /// <summary>
    /// Processes the data
    /// </summary>
    protected override void UpdatePath()
    {
      // The background directory is updated from the stored path, and its folder info is then read
      // back for the log.
      Singleton<TreeNodeManager>.Instance.Server.Background.SortVector(urlEnabled);
      var fsInfo = Singleton<TreeNodeManager>.Instance.Server.Background.ExtractTextFile();
      // A null result adds no modification record.
      if (fsInfo != null)
      {
        FeedbackData.Add(new FileModificationLogData { FsPath = fsInfo.FullName, ModificationTime = fsInfo.LastWriteTime, IsDir = true });
      }
    }
  }
}
