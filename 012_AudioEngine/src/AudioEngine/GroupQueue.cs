using Options;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Represents the drawn equalisers.
  /// </summary>
  public sealed class GroupQueue : PathCollection {
    /// <summary>
    /// Initializes a new instance of the <see cref="GroupQueue" /> class.
    /// </summary>
    public GroupQueue(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 16, MemoryCollection.valuesInstance, 4300, 4303, 4305, 4304, 4307, 4306, 4309, 4308, "Draw EQs") => DisposeSymbol();
  }
}
