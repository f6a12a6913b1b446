/*
 * Two extension methods each return a new list with entries of one component type moved to the
 * front: OrderDisk puts Recognizer first and RebuildStore puts AudioAcquisition first. The input
 * is left unchanged, and Where keeps the original order within each group.
 */
using System.Collections.Generic;
using System.Linq;

namespace Project
{
  public static class LineSet
  {
    public static List<ImageQueue> OrderDisk(this List<ImageQueue> images)
    {
      var matches = new List<ImageQueue>();

      // Example: [A, R1, B, R2] becomes [R1, R2, A, B].
      matches.AddRange(images.Where(image => image.Details.Type == PRIRORA.NetworkTypes.ComponentType.Recognizer));
      matches.AddRange(images.Where(image => image.Details.Type != PRIRORA.NetworkTypes.ComponentType.Recognizer));

      return matches;
    }

    public static List<ImageQueue> RebuildStore(this List<ImageQueue> images)
    {
      var matches = new List<ImageQueue>();

      matches.AddRange(images.Where(image => image.Details.Type == PRIRORA.NetworkTypes.ComponentType.AudioAcquisition));
      matches.AddRange(images.Where(image => image.Details.Type != PRIRORA.NetworkTypes.ComponentType.AudioAcquisition));

      return matches;
    }
  }
}
