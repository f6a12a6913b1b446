#region

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RalneRen.Platform.PathNumberMapViewer
{
    /// <summary>
    /// Holds one regularity's display number map, where the list index is the regular, and derives
    /// lookup views from it.
    /// </summary>
    public class PathNumMapViewerControl : FunctionViewerControl
    {
        #region Public

        public PathNumMapViewerControl(AssignerRegularity pathRegularity, PathNumMapViewer pathNumMapViewer)
            : base(
                new NetworkFunctionId(
                    pathRegularity + "PathDisplayNumMap",
                    AssignerRegularity.PerConsole,
                    0,
                    0,
                    AssignerFunctionLocation.AudioServer),
                null /* no initLedValueEventArgs because it's not controlling an LED */)
        {
            m_pathRegularity = pathRegularity;
            m_pathNumMapViewer = pathNumMapViewer;
        }

        // Get a list of all regulars.
        // The key is the display number.
        // The value is associated regular number.
        // Some regulars might not be displayable depending on the operation, attract mode, etc.
        public Dictionary<int, int> DisplayToRegular => m_displayToRegular;

        public bool VisibleDisplayNumbersAreContiguous
        {
            get => m_visibleDisplayNumbersAreContiguous;
            set => m_visibleDisplayNumbersAreContiguous = value;
        }

        public AssignerRegularity PathRegularity => m_pathRegularity;

        public IReadOnlyList<int> DisplayNumbers => m_displayNumbers;

        public IReadOnlyList<int> VisibleDisplayNumbers => m_visibleDisplayNumbers;

        public IReadOnlyList<int> VisibleRegulars => m_visibleRegulars;

        #endregion

        #region Private

        /// <summary>
        /// Example map {2, -1, 0, 2}: display-to-regular becomes {2:0, 0:2}, visible display
        /// numbers [0, 2], visible regulars [0, 2, 3], and contiguous is false.
        /// </summary>
        private void UpdateMap()
        {
            var displayNumMapList = GetDisplayNumMap();
            var displayRegularPairs =
                displayNumMapList.Select((displayNum, regular) => new {DisplayNum = displayNum, Regular = regular});

            // clone the incoming list so we don't mutate it
            var displayNumMapWithoutUnusedDisplayNumbers =
                displayRegularPairs
                    .Where(pair => pair.DisplayNum != UnusedDisplayNumber)
                    .ToList();

            var orderedMap = new Dictionary<int, int>();

            // When two regulars share a display number, the lower regular wins because pairs are
            // visited in regular order.
            foreach (var pair in displayNumMapWithoutUnusedDisplayNumbers)
            {
                // Make sure each number only appears once (i.e. 2 regulars don't point to the same display number)
                if (!orderedMap.ContainsKey(pair.DisplayNum))
                {
                    orderedMap.Add(pair.DisplayNum, pair.Regular);
                }
            }

            var displayNumbers = displayNumMapList
                .Where(displayNumber => displayNumber != UnusedDisplayNumber)
                .Distinct()
                .OrderBy(displayNumber => displayNumber)
                .ToList();

            var visibleRegulars = displayNumMapList.Select(
                                                           (displayNumber, regular) =>
                                                               displayNumber == UnusedDisplayNumber ? -1 : regular)
                                                    .Where(r => r != -1)
                                                    .ToList();

            // The raw list is stored unchanged, so it still contains the -1 entries and its index
            // is the regular.
            m_displayNumbers = displayNumMapList;
            m_displayToRegular = orderedMap;
            m_visibleDisplayNumbers = displayNumbers;
            m_visibleRegulars = visibleRegulars;
            m_visibleDisplayNumbersAreContiguous = AreContiguous(displayNumbers);
        }

        /// <summary>
        /// The map is rebuilt before listeners are notified, so their handlers see the new values.
        /// </summary>
        protected override void FunctionValueChanged()
        {
            UpdateMap();
            m_pathNumMapViewer?.NotifyMapChanged(m_pathRegularity);
        }

        // May be called from any thread
        private IReadOnlyList<int> GetDisplayNumMap()
        {
            IReadOnlyList<int> displayNumMapList = null;

            lock (m_dataLock)
            {
                // With no value or a wrong value type, an empty map is used. The error is only
                // traced, and every path then counts as not displayed.
                if (m_lastValue == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "PathNumMapViewerControl has no value for function {0}",
                                       m_functionId);
                }
                else if (m_lastValue is PathDisplayNumMapValueEventArgs pathNumberMapValueEventArgs)
                {
                    displayNumMapList = pathNumberMapValueEventArgs.DisplayNumMap;
                }
                else // if we get here, something's wrong
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                                       "PathNumMapViewerControl value is not PathDisplayNumMapValueEventArgs for function {0} (it's {1})",
                                       m_functionId, m_lastValue.GetType());
                }
            }

            return displayNumMapList ?? new List<int>();
        }

        // Do these display numbers constitute a contiguous block (i.e. { 0, 1, 2, ... } or { 2, 3, 4})?
        // If they don't, the client needs to do more work to display the graphics.
        private static bool AreContiguous(List<int> displayNumbers)
        {
            // An empty or single-item list counts as contiguous.
            for (var i = 1; i < displayNumbers.Count; ++i)
            {
                if (displayNumbers[i] != displayNumbers[i - 1] + 1)
                {
                    return false;
                }
            }

            return true;
        }

        private const int UnusedDisplayNumber = -1;

        private readonly AssignerRegularity m_pathRegularity;
        private readonly PathNumMapViewer m_pathNumMapViewer;

        private Dictionary<int, int>
            m_displayToRegular = new Dictionary<int, int>(); // displayNum to regular

        private bool m_visibleDisplayNumbersAreContiguous; // are the displayNums contiguous?

        private IReadOnlyList<int> m_displayNumbers = new List<int>(); // displayNums indexed by regular

        private IReadOnlyList<int> m_visibleDisplayNumbers = new List<int>(); // sorted, distinct displayNums

        private IReadOnlyList<int> m_visibleRegulars = new List<int>(); // sorted regulars
        #endregion
    }
}
