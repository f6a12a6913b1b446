using Options;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Represents a seven-band dynamic equaliser.
  /// </summary>
  public sealed class ActivityTree : AssistantList {
    /// <summary>
    /// Initializes a new instance of the <see cref="ActivityTree" /> class.
    /// </summary>
    public ActivityTree(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 7, 1, MemoryCollection.childColor, MemoryCollection.handlerAvailable, 5300, new AssistantList.ActivatorSet(5303, 5302), new AssistantList.ActivatorSet(5305, 5304), new AssistantList.ActivatorSet(5307, 5306), new AssistantList.ActivatorSet(5309, 5308), new AssistantList.ActivatorSet(5311, 5310), new AssistantList.ActivatorSet(5313, 5312), new AssistantList.ActivatorSet(5315, 5314), new AssistantList.ActivatorSet(5317, 5316), new AssistantList.ActivatorSet(5319, 5318), new AssistantList.ActivatorSet(5321, 5320), new AssistantList.ActivatorSet(5323, 5322), new AssistantList.ActivatorSet(5325, 5324), new AssistantList.ActivatorSet(5327, 5326)) {
    }
  }
}
