/*
 * Maps each key of a card sequence to the DeploymentManager at position context in that card's
 * ClearCondition array.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
  static class IconSet
  {
    public static Dictionary<T, DeploymentManager> LoadMenuItem<T> (this IEnumerable<KeyValuePair<T, MenuSerializer>> cards, int context)
    {
      // Duplicate keys make ToDictionary throw, and a context outside the array throws when
      // indexing.
      return cards.ToDictionary (GetKey<T>, serializer => serializer.Value.ClearCondition [context]);
    }
    
    static T GetKey<T> (KeyValuePair<T, MenuSerializer> kvp)
    {
      return kvp.Key;
    }
  }
}
