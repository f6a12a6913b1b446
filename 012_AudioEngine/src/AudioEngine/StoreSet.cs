/*
 * Configures an AssistantList with base numbers 11824 and 5900, seventeen AssistantContext key
 * pairs and the HallAverage type; the class adds no behaviour of its own.
 */
namespace AudioEngine
{
  public class StoreSet : AssistantList
  {
    /// <summary>
    /// In each pair the second key is one below the first. Argument position, not numeric order, is
    /// what places 5937/5936 fifth.
    /// </summary>
    public StoreSet (XmlFileFactory queryID, int activeFont) : base (queryID, activeFont,
        11824, 5900,
      new AssistantContext ( 5903, 5902),
      new AssistantContext ( 5905, 5904),
      new AssistantContext ( 5907, 5906),
      new AssistantContext ( 5911, 5910),
      new AssistantContext ( 5937, 5936),
      new AssistantContext ( 5913, 5912),
      new AssistantContext ( 5915, 5914),
      new AssistantContext ( 5917, 5916),
      new AssistantContext ( 5919, 5918),
      new AssistantContext ( 5921, 5920),
      new AssistantContext ( 5923, 5922),
      new AssistantContext ( 5925, 5924),
      new AssistantContext ( 5927, 5926),
      new AssistantContext ( 5929, 5928),
      new AssistantContext ( 5931, 5930),
      new AssistantContext ( 5933, 5932),
      new AssistantContext ( 5935, 5934),
      PRIRORA.NetworkTypes.ReverbHallERType.HallAverage)
    {
    }
  }
}
