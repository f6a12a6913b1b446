using Options;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Represents a six-band dynamic equaliser.
  /// </summary>
  public sealed class DriveList : AssistantList {
    /// <summary>
    /// Initializes a new instance of the <see cref="DriveList" /> class.
    /// </summary>
    public DriveList(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 6, 2, MemoryCollection.keywordsHeader, MemoryCollection.previousKeywords, 5200, new AssistantList.ActivatorSet(5203, 5202), new AssistantList.ActivatorSet(5205, 5204), new AssistantList.ActivatorSet(5207, 5206), new AssistantList.ActivatorSet(5209, 5208), new AssistantList.ActivatorSet(5211, 5210), new AssistantList.ActivatorSet(5213, 5212), new AssistantList.ActivatorSet(5215, 5214), new AssistantList.ActivatorSet(5217, 5216), new AssistantList.ActivatorSet(5219, 5218), new AssistantList.ActivatorSet(5221, 5220), new AssistantList.ActivatorSet(5223, 5222), new AssistantList.ActivatorSet(5225, 5224), new AssistantList.ActivatorSet(5227, 5226)) {
    }
  }
}
