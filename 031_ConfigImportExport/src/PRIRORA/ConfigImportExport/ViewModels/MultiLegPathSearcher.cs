/*
 * Groups a flat list of path names into multi-leg paths by finding runs of names that share a base
 * name and end in channel suffixes such as L, C and R. MultiLegPathSearcher walks the list from
 * the start. At each position it tries a fixed table of SuffixPattern entries in order. The first
 * pattern whose legs all match yields a path of that format, and the scan jumps past its legs. A
 * position that no pattern matches becomes a mono path named by the unchanged entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using FormatName = PRIRORA.DisplayUtils.ChannelModes;
using FormatUtilities = PRIRORA.DisplayUtils.ChannelModesUtilities;
using ConfigImportExport;

namespace PRIRORA.ConfigImportExport.ViewModels
{
   /// <summary>
   /// One channel layout: a format plus, for each leg in order, the suffix that each consecutive
   /// name must end with.
   /// </summary>
   internal class SuffixPattern
   {
      private FormatId m_pathFormat;
      private string[] m_suffixList;
      /// <summary>
      /// Separators left behind once a suffix is cut off, so that "Dlg_L" and "Dlg L" both reduce
      /// to "Dlg".
      /// </summary>
      private readonly char[] s_charsToTrimFromEnd = {'_', '-', ' ', '.'};

      public SuffixPattern(FormatId format, string[] suffixes)
      {
         // Each leg needs exactly one suffix, so the suffix count must equal the format's
         // component count. Suffixes are stored lower-case to match the lower-cased name test.
         PriroraAssert.Assert(suffixes.Length.Equals(format.NumComponents));
         PathFormat = format;
         SuffixList = suffixes.Select(x => x.ToLowerInvariant()).ToArray();
      }

      private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MultiLegPathSuffixSearch", SourceLevels.Warning);

      public FormatId PathFormat
      {
         get { return m_pathFormat; }
         private set { m_pathFormat = value; }
      }

      public string[] SuffixList
      {
         get { return m_suffixList; }
         private set { m_suffixList = value; }
      }

      public int LegCount
      {
         get { return SuffixList.Length; }
      }

      /// <summary>
      /// Returns a path only if the LegCount names starting at startPos each end with their suffix
      /// and all reduce to the same base name. Otherwise it returns null, including when too few
      /// names remain. Example with suffixes l and r: "Dlg L" and "Dlg R" both reduce to "Dlg",
      /// giving a path named Dlg.
      /// </summary>
      public PathData FindMatch(string[] fullPathList, int startPos)
      {
         if(startPos + LegCount <= fullPathList.Length)
         {
            var nameParts = new List<string>();
            var match = true;

            var name = "";
            for(var i = 0; i < LegCount; i++)
            {
               name = fullPathList[startPos + i];
               // Because && short-circuits, no suffix is trimmed after a leg fails; the loop still
               // runs to the end, but the result is already a mismatch.
               match = match && TrimSuffixFromEnd(ref name, SuffixList[i]);
               name = name?.Trim();
               nameParts.Add(name);
            }
            // The comparison is case-sensitive and made against the last leg's base name, so "Dlg
            // L" with "dlg R" does not match.
            if(match && nameParts.All(x => x.Equals(name)))
            {
               s_trace.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}", SuffixList.AsString(),
                                  PathFormat, name);
               return new PathData {FormatIdData = PathFormat, Name = name};
            }
         }
         return null;
      }

      /// <summary>
      /// Trims whitespace, then makes a case-insensitive ends-with test. On a hit it strips the
      /// suffix and trailing separators, keeping the name's original case. A null name never
      /// matches. No separator is needed before the suffix, so "Vocal" matches l and becomes
      /// "Voca".
      /// </summary>
      private bool TrimSuffixFromEnd(ref string name, string suffix)
      {
         if(name != null)
         {
            name = name.Trim();
            var isSuffix = name.ToLowerInvariant().EndsWith(suffix);
            if(isSuffix)
            {
               s_trace.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, name);
               name = name.Substring(0, name.Length - suffix.Length);
               name = name.TrimEnd(s_charsToTrimFromEnd);
            }

            return isSuffix;
         }
         return false;
      }
   }

   public class MultiLegPathSearcher
   {
      private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MultiLegPathSearcher", SourceLevels.Warning);
      /// <summary>
      /// Order decides which pattern wins: the 5.1 layouts come first, then 4.0, LCR and stereo, so
      /// a longer layout is found before a shorter one that could match its first legs.
      /// </summary>
      private static readonly List<SuffixPattern> s_suffixList = new List<SuffixPattern>
                                                                   {
                                                                      new SuffixPattern(LookupFormatId(FormatName.FiveOne), new[] { "L", "R", "C", "Sub", "Ls", "Rs" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.FiveOne), new[] { "L", "R", "C", "LFE", "Ls", "Rs" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.FiveOne), new[] { "L", "R", "C", "LF", "Ls", "Rs" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.FiveOne), new[] { "L", "C", "R", "Ls", "Rs", "Sub" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.FiveOne), new[] { "L", "C", "R", "Ls", "Rs", "LFE" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.FiveOne), new[] { "L", "C", "R", "Ls", "Rs", "LF" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.FourNought), new[] { "L", "R", "Ls", "Rs" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.LCR), new[] { "S/L", "C", "S/R" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.LCR), new[] { "S/R", "C", "S/L" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.LCR), new[] { "SR", "C", "SL" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.LCR), new[] { "SL", "C", "SR" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.LCR), new[] { "L", "C", "R" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.LCR), new[] { "R", "C", "L" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.Stereo), new[] { "S/L", "S/R" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.Stereo), new[] { "S/R", "S/L" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.Stereo), new[] { "SL", "SR" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.Stereo), new[] { "SR", "SL" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.Stereo), new[] { "R", "L" }),
                                                                      new SuffixPattern(LookupFormatId(FormatName.Stereo), new[] { "L", "R" })
                                                                   };

      /// <summary>
      /// Returns one PathData per group in list order. Any exception, such as the one thrown for a
      /// null pathList, ends the scan and returns the paths collected so far.
      /// </summary>
      public List<PathData> FindMultiLegPaths(List<string> pathList)
      {
         var retVal = new List<PathData>();
         try
         {
            var fullPathList = pathList.ToArray();
            var pos = 0;
            while(pos < fullPathList.Length)
            {
               var headData = GetNextMultiLegPath(fullPathList, pos);
               retVal.Add(headData);
               s_trace.TraceEvent(TraceEventType.Information, 0, "FindMultiLegPaths: Added {0}", headData);
               // For a matched pattern, the component count equals its leg count, as asserted in
               // SuffixPattern, so the next search starts right after the group.
               pos += headData.FormatIdData.NumComponents;
            }
         }
         catch(Exception ex)
         {
            s_trace.TraceEvent(TraceEventType.Information, 0, "FindMultiLegPaths: exception {0}", ex);
         }

         return retVal;
      }

      /// <summary>
      /// Returns the first matching pattern in table order; the mono fallback keeps the raw,
      /// untrimmed entry as its name.
      /// </summary>
      private PathData GetNextMultiLegPath(string[] fullPathList, int startPos)
      {
         foreach(var suffices in s_suffixList)
         {
            var pathData = suffices.FindMatch(fullPathList, startPos);
            if(pathData != null)
            {
               return pathData;
            }
         }
         s_trace.TraceEvent(TraceEventType.Information, 0, "GetNextMultiLegPath: no multi leg path info found at pos {0} [{1}], returning mono", startPos,
                            fullPathList[startPos]);
         return new PathData
                   {
                                        FormatIdData = FormatUtilities.GetFormatId(FormatName.Mono),
                                        Name = fullPathList[startPos]
                                     };
      }

      /// <summary>
      /// Used while building the static pattern table; it asserts that each format name resolves to
      /// a format id.
      /// </summary>
      private static FormatId LookupFormatId(FormatName format)
      {
         var retval = FormatUtilities.GetFormatId(format);
         PriroraAssert.Assert(retval != null, "Unknown FormatName entry");
         return retval;
      }
   }
}
