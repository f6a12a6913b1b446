/*
 * Configures an AssistantList with base numbers 11904 and 6100, seventeen AssistantContext key
 * pairs and the PlateLarge type; the class adds no behaviour of its own.
 */
namespace AudioEngine
{
  public class ControlQueue : AssistantList
  {
    /// <summary>
    /// In each pair the second key is one below the first. Argument position, not numeric order, is
    /// what places 6137/6136 fifth.
    /// </summary>
    public ControlQueue (XmlFileFactory queryID, int activeFont) : base (queryID, activeFont,
        11904, 6100,
      new AssistantContext ( 6103, 6102),
      new AssistantContext ( 6105, 6104),
      new AssistantContext ( 6107, 6106),
      new AssistantContext ( 6111, 6110),
      new AssistantContext ( 6137, 6136),
      new AssistantContext ( 6113, 6112),
      new AssistantContext ( 6115, 6114),
      new AssistantContext ( 6117, 6116),
      new AssistantContext ( 6119, 6118),
      new AssistantContext ( 6121, 6120),
      new AssistantContext ( 6123, 6122),
      new AssistantContext ( 6125, 6124),
      new AssistantContext ( 6127, 6126),
      new AssistantContext ( 6129, 6128),
      new AssistantContext ( 6131, 6130),
      new AssistantContext ( 6133, 6132),
      new AssistantContext ( 6135, 6134),
      PRIRORA.NetworkTypes.ReverbHallERType.PlateLarge)
    {
    }
  }
}
