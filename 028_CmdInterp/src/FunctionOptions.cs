/*
 * Pages an array of results to the console: it prints the count, then hands the results to an
 * action in chunks of a set size, asking before each chunk when there are more results than fit in
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
  public static class FunctionOptions {
    public delegate IEnumerable<T> PackageHelper<T> (IEnumerable<T> input);

    public delegate U[] ImageDictionary<U> (PackageHelper<U> filter);

    public const int result_chunk = 100;

    public static void ChangePath<T> (this T[] results, Action<T> action, int chunk = result_chunk)
    where T : class {
      Console.WriteLine ("Got {0} results.", results.Length);
      if (results.Length == 0) return;
      // E.g. 250 results with chunk 100 prompt for 1 to 100, 101 to 200 and 201 to 250, with "150
      // results remain" and "50 results remain" in between; 80 results print with no prompt.
      var chunked = results.Length > chunk;
      var done = false;

      using (var e = results.AsEnumerable ().GetEnumerator ()) {
        // i is the 1-based number of the next result; once it passes results.Length, done ends the
        // loop.
        var i = 1;
        while (!done) {
          if (chunked) {
            while (true) {
              var beg = i;
              var end = Math.Min (results.Length, i + chunk - 1);
              Console.Write ("Press return to print results {0} to {1} or enter \"q\" to abort: ", beg, end);
              if (ReadContinue (ref done)) break;
              Console.WriteLine ("Invalid input...\n");
            }
            if (done) break;
          }

          Console.WriteLine ();

          foreach (T result in ProjectToken.ChangePath<T> (TemplateCollection.InsertLine<T> (e, chunk)))
          {
            action (result);
            ++i;
            if (i > results.Length)
              done = true;
          }
          if (done) break;

          Console.WriteLine ("{0} results remain", results.Length - i + 1);

        }
      }
    }

    /// <summary>
    /// Returns true to proceed or stop and false to prompt again; an empty line continues, a lone
    /// lowercase q (surrounding spaces allowed) stops.
    /// </summary>
    private static bool ReadContinue (ref bool done) {
      var txt = Console.ReadLine();
      // End of input stops paging.
      if (txt == null) {
        done = true; return true;
      }
      if (txt.Length == 0) return true;
      var trimmed = txt.Trim ();
      if (trimmed.Length == 1 && trimmed[0] == 'q') {
        done = true; return true;
      }
      return false;
    }
  }
}
