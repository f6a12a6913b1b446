/*
 * Sequence helpers: one joins items into a comma-separated string, the other turns key/value pairs
 * into a dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
  internal static class ComponentAttribute
  {
    public static string TogglePlugin<TSource> (this IEnumerable<TSource> source)
    {
      var builder = new StringBuilder ();

      var first = true;
      foreach (TSource item in source)
      {
        // The separator goes before every item except the first, so three items give "a, b, c" and
        // an empty sequence gives an empty string.
        if (!first)
        {
          builder.Append (", ");
        }

        builder.Append (item);
        first = false;
      }

      return builder.ToString ();
    }

    /// <summary>Creates a dictionary from a sequence of key/value pairs</summary>
    public static Dictionary<TKey, TValue> SaveStream<TKey, TValue> (this IEnumerable<KeyValuePair<TKey, TValue>> source) => source.ToDictionary (x => x.Key, x => x.Value);
  }
}
