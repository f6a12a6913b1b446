using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Locates a subset of the points whose names match a sub-path
    /// </summary>
    internal class MultiLegPathSuffixSearch
    {
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource(nameof(MultiLegPathSuffixSearch), SourceLevels.Warning);

        private FormatId _format;
        private string[] _pathSuffixesLower;
        private readonly char[] _suffixSeparators = {'_', '-', ' ', '.'};

        /// <summary>
        /// Construct a MultiLegPathSuffixSearch for a given path format and list of path suffixes
        /// </summary>
        /// <param name="pathFormatId">path format being searched</param>
        /// <param name="pathSuffixes">array of path suffixes; ordered from inner to outer (so search starts at last element in array)</param>
        public MultiLegPathSuffixSearch(FormatId pathFormatId, string[] pathSuffixes)
        {
            // Each path component of the format needs exactly one suffix.
            PriroraAssert.Assert(pathSuffixes.Length.Equals(pathFormatId.NumComponents));
            PathFormat = pathFormatId;
            _pathSuffixesLower = pathSuffixes.Select(suffixName => suffixName.ToLowerInvariant()).ToArray();
        }

        /// <summary>
        /// FormatId of path being searched for
        /// </summary>
        public FormatId PathFormat
        {
            get => _format;
            private set => _format = value;
        }

        /// <summary>
        /// Path suffix strings being searched for (ordered from inner to outer - start with last element)
        /// </summary>
        public string[] SuffixList
        {
            get => _pathSuffixesLower;
            private set => _pathSuffixesLower = value;
        }

        /// <summary>
        /// Number of path legs being searched for (also number of suffixes in array)
        /// </summary>
        public int LegCount => SuffixList.Length;

        /// <summary>
        /// Given a string, see if it matches all of the suffixes contained in the MultiLegPathSuffixSearch
        /// </summary>
        /// <param name="possibleItemNames">array of names to look</param>
        /// <param name="startIndex">where to start in the array</param>
        /// <returns>a list of paths with given suffixes representing the multi-leg path, or null
        /// if it is not possible to match all of the given suffixes</returns>
        public PathData FindMatchingSuffixes(string[] possibleItemNames, int startIndex)
        {
            // All LegCount names from startIndex onward must exist. For example, with startIndex 3
            // and two legs, the array needs at least 5 names.
            if (startIndex + LegCount <= possibleItemNames.Length)
            {
                string pointName = "";
                List<string> pointParts = new List<string>();
                bool result = true;
                // The suffix at index i is paired with the name at startIndex + i.
                for (int i = 0; i < LegCount; i++)
                {
                    pointName = possibleItemNames[startIndex + i];
                    // Once one leg fails, the short-circuit skips trimming the remaining names.
                    // The result is already no match, so their untrimmed values do not matter.
                    result = result && TrimSuffixFromEnd(ref pointName, SuffixList[i]);
                    pointName = pointName?.Trim();
                    pointParts.Add(pointName);
                }

                // A match needs every leg to trim to the same base name as the last leg. The
                // comparison is case-sensitive even though suffix matching is not. For example,
                // "Pump A_in" and "Pump A-out" with suffixes "in" and "out" both reduce to "Pump
                // A".
                if (result && pointParts.All(suffix => suffix.Equals(pointName)))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                        "FindMatchingSuffixes: Found match for {0} format={1} name={2}",
                        SuffixList.AsString(false, false, " "), PathFormat, pointName);
                    return new PathData {FormatIdData = PathFormat, Name = pointName};
                }
            }

            return null;
        }

        private bool TrimSuffixFromEnd(ref string input, string suffix)
        {
            if (input != null)
            {
                input = input.Trim();
                // The suffixes were lowercased in the constructor, so lowercasing the input here
                // makes the suffix test case-insensitive. The original casing is kept in the
                // trimmed name.
                bool trimmed = input.ToLowerInvariant().EndsWith(suffix);
                if (trimmed)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                        "TrimSuffixFromEnd: removing \"{0}\" from \"{1}\"", suffix, input);
                    input = input.Substring(0, input.Length - suffix.Length);
                    // Separators left behind by the suffix are removed, so "Pump_in" and "Pump in"
                    // both give "Pump".
                    input = input.TrimEnd(_suffixSeparators);
                }


                return trimmed;
            }

            // A null name never matches a suffix.
            return false;
        }
    }
}
