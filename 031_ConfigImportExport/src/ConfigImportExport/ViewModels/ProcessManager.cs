using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System;

namespace PRIRORA.ConfigImportExport.ViewModels {
    /// <summary>
    /// Matches the legs of a multi-leg path against a sequence of lines.
    /// Each leg is designated by a literal suffix which occurs at the end of the leg name,
    /// so "dta_pathpower_dta1" is suffixed by "dta1".
    /// SelectDockingPane() examines consecutive lines and checks that each one ends with the suffix of its leg
    /// and that all legs share the same name. The name of the path is assigned in SelectDockingPane.
    /// </summary>
    internal class ProcessManager {
        private readonly static SeverityTraceSource trc = new SeverityTraceSource("MultiLegPathSuffixSearch",
                                                    SourceLevels.Warning);
        readonly char[] separatorChars = { '_', '-', ' ', '.' };

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="pathFormat">format of the path</param>
        /// <param name="suffixes">must be the same length as PathFormat.NumComponents</param>
        public ProcessManager(FormatId pathFormat, string[] suffixes) {
            // One suffix per component, and LegCount relies on this to match PathFormat.
            PriroraAssert.Assert(suffixes.Length.Equals(pathFormat.NumComponents));
            PathFormat = pathFormat;
            // Lowering the suffixes once here lets TrimSuffixFromEnd compare without lowering them
            // on every line.
            SuffixList = suffixes.Select(suffix => suffix.ToLowerInvariant()).ToArray();
        }
        /// <summary>
        /// Format of the path
        /// </summary>
        public FormatId PathFormat {
            get { return pathFormatValue; }
            private set { pathFormatValue = value; }
        }
        private FormatId pathFormatValue; // pathFormatValue.NumComponents is always equal to suffixListValue.Length;
        /// <summary>
        /// Lower-case suffixes, one per leg.
        /// </summary>
        public string[] SuffixList {
            get { return suffixListValue; }
            private set { suffixListValue = value; }
        }
        private string[] suffixListValue;

        /// <summary>
        /// Number of legs
        /// </summary>
        public int LegCount {
            get { return SuffixList.Length; }
        }

        /// <summary>
        /// Starting at startLine, determine for each leg whether the line ends with the leg suffix in the same sequence,
        /// and whether the names left after removing the suffixes are all the same.
        /// </summary>
        /// <param name="lines">lines that should contain suffix</param>
        /// <param name="startLine">index of the line of the first leg</param>
        /// <returns>found path, null if not found</returns>
        public PathData SelectDockingPane(string[] lines, int startLine) {
            // Keeps every leg index inside the array. For example, 3 legs starting at line 8 of 10
            // lines gives 11 > 10, so it returns null.
            if (startLine + LegCount <= lines.Length) {
                var legNames = new List<string>();
                var allSuffixesFound = true;
                var name = "";

                for (var leg = 0; leg < LegCount; leg++) {
                    name = lines[startLine + leg]; // dta_pathpower_dta1
                    // The && stops calling TrimSuffixFromEnd once one leg fails, so later legs
                    // keep their suffix; the result is null either way.
                    allSuffixesFound = allSuffixesFound && TrimSuffixFromEnd(ref name, SuffixList[leg]);
                    // Also trims lines whose suffix was not removed, so their names are compared
                    // without surrounding spaces.
                    name = name?.Trim();
                    legNames.Add(name); // extract name "dta_pathpower"
                } // all collected names must be the same

                // if any one entry fails, we have not found the path
                if (allSuffixesFound && legNames.All(legName => legName.Equals(name))) {
                    trc.TraceEvent(TraceEventType.Information, 0, "FindMatchingSuffixes: Found match for {0} format={1} name={2}", SuffixList.AsString(false),
                        PathFormat, name);
                    return new PathData { FormatIdData = PathFormat, Name = name };
                }
            } // else PathData specifies more lines than are present
            return null;  // didn't find a match
        }

        /// <summary>
        /// If the text line ends with the provided suffix return TRUE and remove the suffix from the text.
        /// </summary>
        /// <param name="text">text in line</param>
        /// <param name="suffix">suffix to find</param>
        /// <returns>FALSE if no suffix</returns>
        private bool TrimSuffixFromEnd(ref string text, string suffix) {
            // A null line counts as a leg without its suffix.
            if (text != null) {
                text = text.Trim();
                // SuffixList is already lower-case, so only the text is lowered here and the match
                // ignores case. The returned name keeps its original casing.
                var flag = text.ToLowerInvariant().EndsWith(suffix);
                if (flag) {
                    trc.TraceEvent(TraceEventType.Information, 0, "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, text);
                    text = text.Substring(0, text.Length - suffix.Length);
                    // All trailing separators are removed, so "dta_pathpower_dta1" with suffix
                    // "dta1" becomes "dta_pathpower_" and then "dta_pathpower". Without this, legs
                    // joined with '-' and '_' would leave different names.
                    text = text.TrimEnd(separatorChars); // remove dash, underscore, etc remaining after removing suffix
                }
                return flag;
            }
            return false;
        }
    }
}
