/*
 * Configures an AssistantList with base numbers 11792 and 5800, seventeen AssistantContext key
 * pairs and the SmallRoom type; the class adds no behaviour of its own.
 */
namespace AudioEngine
{
  public class DatabaseLayout : AssistantList
  {
    /// <summary>
    /// In each pair the second key is one below the first. Argument position, not numeric order, is
    /// what places 5837/5836 fifth.
    /// </summary>
    public DatabaseLayout (XmlFileFactory queryID, int activeFont) : base (queryID, activeFont,
        11792, 5800,
      new AssistantContext ( 5803, 5802),
      new AssistantContext ( 5805, 5804),
      new AssistantContext ( 5807, 5806),
      new AssistantContext ( 5811, 5810),
      new AssistantContext ( 5837, 5836),
      new AssistantContext ( 5813, 5812),
      new AssistantContext ( 5815, 5814),
      new AssistantContext ( 5817, 5816),
      new AssistantContext ( 5819, 5818),
      new AssistantContext ( 5821, 5820),
      new AssistantContext ( 5823, 5822),
      new AssistantContext ( 5825, 5824),
      new AssistantContext ( 5827, 5826),
      new AssistantContext ( 5829, 5828),
      new AssistantContext ( 5831, 5830),
      new AssistantContext ( 5833, 5832),
      new AssistantContext ( 5835, 5834),
      PRIRORA.NetworkTypes.ReverbHallERType.SmallRoom)
    {
    }
  }
}
