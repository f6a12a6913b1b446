/*
 * Sorts argument strings into flag groups and "letter space value" options, then reports whether a
 * letter is set or returns an option's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
namespace PRIRORA.CmdInterp {
  ///<summary>Splits argument lists into flag groups and single-letter options with values.</summary>
  static class PartitionManager {
    internal static IEnumerable<string> SearchDevice(this IEnumerable<string> args)=>
      args.Where( (p) => p.Length < 2 || p[1]!=' ');
    /// <summary>
    /// "o out.txt" qualifies, but a two-character entry such as "o " fits neither filter.
    /// </summary>
    internal static IEnumerable<string> AllocateTemplate(this IEnumerable<string> args) =>
      args.Where( (p) => p.Length > 2 && p[1]==' ');
    internal static bool CheckAction(this IEnumerable<string> args, char option) {
      // Materialized once so both filters read the same sequence.
      var all = args.ToArray();
      return SearchDevice(all).Any(
          (s) => s.Any((ch) => ch == option))
          || AllocateTemplate(all).Any((s) => s[0] == option);
    }
    internal static bool DetachMethod(this IEnumerable<string> args,
                                      char option, out string value) {
      var all = AllocateTemplate(args).Where((p) => p[0]==option).ToArray();
      if (all.Length == 0) { value=null; return false; }
      // For "o  out.txt " this yields "out.txt"; later matches are ignored.
      value = all[0].Substring(2).Trim();
      return true;
    }
  }
}
