/*
 * Counts restore attempts per tag name in memory, with MaxAttempts as the limit callers compare
 * against. An unknown tag reads as zero, and a reset changes only tags already counted.
 */
using System.Collections.Generic;

namespace Project
{
  class RestoreAttempts
  {
    public const int MaxAttempts = 3;
    readonly Dictionary<string, int> attempts = new Dictionary<string, int> ();

    public void IncrementAttempts (string tagName)
    {
      if (! attempts.ContainsKey (tagName))
        attempts [tagName] = 0;
      attempts [tagName]++;
    }

    public void ResetAttempts (string tagName)
    {
      if (attempts.ContainsKey (tagName))
        attempts [tagName] = 0;
    }
    public int GetAttempts (string tagName)
    {
      return attempts.ContainsKey (tagName) ? attempts [tagName] : 0;
    }
  }
}
