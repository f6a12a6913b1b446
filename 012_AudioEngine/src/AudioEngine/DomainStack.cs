using Options;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Represents a five-band dynamic equaliser.
  /// </summary>
  public sealed class DomainStack : AssistantList {
    /// <summary>
    /// Initializes a new instance of the <see cref="DomainStack" /> class.
    /// </summary>
    public DomainStack(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 5, 4, MemoryCollection.nextFont, MemoryCollection.syncObjectInitialized, 1900, new AssistantList.ActivatorSet(1903, 1902), new AssistantList.ActivatorSet(1905, 1904), new AssistantList.ActivatorSet(1907, 1906), new AssistantList.ActivatorSet(1909, 1908), new AssistantList.ActivatorSet(1911, 1910), new AssistantList.ActivatorSet(1913, 1912), new AssistantList.ActivatorSet(1915, 1914), new AssistantList.ActivatorSet(1917, 1916), new AssistantList.ActivatorSet(1919, 1918), new AssistantList.ActivatorSet(1921, 1920), new AssistantList.ActivatorSet(1923, 1922), new AssistantList.ActivatorSet(1925, 1924), new AssistantList.ActivatorSet(1927, 1926)) {
    }
  }
}
