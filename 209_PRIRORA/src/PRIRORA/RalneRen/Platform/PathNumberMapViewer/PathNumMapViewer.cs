#region

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RalneRen.Platform.PathNumberMapViewer
{
    // The job of PathNumberMapViewer is to keep track of path mappings and expose the mappings in a useful way
    public class PathNumMapViewer
    {
        #region public members

        /// <summary>
        /// There can be only one instance. A second construction fails the assert, and the last one
        /// constructed becomes TheViewer.
        /// </summary>
        public PathNumMapViewer()
        {
            PriroraAssert.Assert(s_theViewer == null, "PathNumMapViewer() already created.");
            foreach (var mapConfigData in PathDisplayNumMapConstants.MappedRegularities)
            {
                var regularity = mapConfigData.Regularity;
                m_mapViewerControls.Add(regularity, new PathNumMapViewerControl(regularity, this));
            }
            s_theViewer = this;
        }

        public event EventHandler<AssignerRegularityEventArgs> MapChanged;

        protected void OnMapChanged(AssignerRegularityEventArgs e)
        {
            MapChanged?.Invoke(this, e);
        }

        public static PathNumMapViewer TheViewer
        {
            get
            {
                // Reading this before the constructor has run fails the assert.
                PriroraAssert.Assert(s_theViewer != null);
                return s_theViewer;
            }
        }

        public PathNumMapViewerControl GetMapViewerControl(AssignerRegularity regularity)
        {
            // Returns null for a regularity that has no configured map.
            m_mapViewerControls.TryGetValue(regularity, out var result);
            return result;
        }

        // Can the path be displayed (in response to PathChoose or DisplayHome)
        public bool PathDisplayed(AssignerRegularity regularity, int regular)
        {
            PriroraAssert.Assert(regular >= 0, "PathNumMapViewer.PathDisplayed passed invalid regular");
            // For an unmapped regularity, any regular of zero or more counts as displayed, because
            // its display number is the regular itself.
            return GetDisplayNumber(regularity, regular) != UnusedDisplayNumber;
        }

        // What is the display number for the regular?
        // In general, the caller should not make any assumptions about the relationship between display number and regular.
        // For example, the display number might be regular+1 today, but it may change in the future.
        // The display number can be UnusedDisplayNumber.
        public int GetDisplayNumber(AssignerRegularity regularity, int regular)
        {
            PriroraAssert.Assert(regular >= 0, "PathNumMapViewer.GetDisplayNumber passed invalid regular");
            if (m_mapViewerControls.TryGetValue(regularity, out var pathNumMapViewerControl))
            {
                var displayNumbers = pathNumMapViewerControl.DisplayNumbers;
                // A regular past the end of the map yields UnusedDisplayNumber, so it is not
                // displayed.
                return regular >= 0 && regular < displayNumbers.Count ? displayNumbers[regular] : UnusedDisplayNumber;
            }

            // DisplayNumber will be the same as regular number.
            return regular;
        }

        // What is the regular for the display number?
        public int? GetRegular(AssignerRegularity regularity, int displayNumber)
        {
            PriroraAssert.Assert(displayNumber != UnusedDisplayNumber);
            // Returns null when no regular has this display number.
            return GetDisplayToRegular(regularity).TryGetValue(displayNumber, out var regular) ? (int?)regular : null;
        }

        // Get a list of all regulars that are visible.
        // Some regulars might not be visible depending on the operation, attract mode, etc.
        public IReadOnlyList<int> GetVisibleRegulars(AssignerRegularity regularity)
        {
            return m_mapViewerControls.TryGetValue(regularity, out var pathNumMapViewerControl)
                       ? pathNumMapViewerControl.VisibleRegulars
                       : GetAllRegulars(regularity);
        }

        // Get a list of display numbers corresponding to GetVisibleRegulars();
        // The display numbers are sorted and distinct.
        public IReadOnlyList<int> GetVisibleDisplayNumbers(AssignerRegularity regularity)
        {
            // For unmapped regularities, regulars double as display numbers, so the full regular
            // list is returned.
            return m_mapViewerControls.TryGetValue(regularity, out var pathNumMapViewerControl)
                       ? pathNumMapViewerControl.VisibleDisplayNumbers
                       : GetAllRegulars(regularity);
        }

        public IReadOnlyList<int> GetDisplayNumbers(AssignerRegularity regularity)
        {
            return m_mapViewerControls.TryGetValue(regularity, out var pathNumMapViewerControl)
                       ? pathNumMapViewerControl.DisplayNumbers
                       : GetAllRegulars(regularity);
        }

        // Do the visible display numbers constitute a contiguous block?
        // If they are, the client is able to use XXXFrame/rrr.png graphics directly.
        // Otherwise, the client will have to translate the display number to rrr before displaying the graphics.
        public bool VisibleDisplayNumbersAreContiguous(AssignerRegularity regularity)
        {
            // Unmapped regularities count as contiguous because their display numbers are the
            // regulars themselves.
            return !m_mapViewerControls.TryGetValue(regularity, out var pathNumMapViewerControl) || pathNumMapViewerControl.VisibleDisplayNumbersAreContiguous;
        }

        public Dictionary<int, int> GetDisplayToRegular(AssignerRegularity regularity)
        {
            // The unmapped case builds a new identity dictionary on every call. The mapped case
            // returns the control's live instance.
            return m_mapViewerControls.TryGetValue(regularity, out var pathNumMapViewerControl)
                       ? pathNumMapViewerControl.DisplayToRegular
                       : GetAllRegulars(regularity).ToDictionary(r => r, d => d);
        }
        #endregion
        #region internal members

        internal void NotifyMapChanged(AssignerRegularity regularity)
        {
            OnMapChanged(new AssignerRegularityEventArgs(regularity));
        }
        #endregion
        #region private members

        /// <summary>
        /// The regular list for each regularity is built once and cached in a static field, shared
        /// by all instances. The lock guards the cache against concurrent callers.
        /// </summary>
        private IReadOnlyList<int> GetAllRegulars(AssignerRegularity regularity)
        {
            IReadOnlyList<int> pathChoices;

            lock (s_allRegularsLock)
            {
                if (!s_allRegularsByRegularity.TryGetValue(regularity, out pathChoices))
                {
                    pathChoices = AssignerRegularityHelper.AllRegulars(regularity).ToList();
                    s_allRegularsByRegularity[regularity] = pathChoices;
                }
            }

            return pathChoices;
        }

        private const int UnusedDisplayNumber = -1;

        private static PathNumMapViewer s_theViewer;

        private readonly Dictionary<AssignerRegularity, PathNumMapViewerControl> m_mapViewerControls = new Dictionary<AssignerRegularity, PathNumMapViewerControl>();
        private static readonly Dictionary<AssignerRegularity, IReadOnlyList<int>> s_allRegularsByRegularity = new Dictionary<AssignerRegularity, IReadOnlyList<int>>();
        private static readonly object s_allRegularsLock = new object();
        #endregion
    }
}
