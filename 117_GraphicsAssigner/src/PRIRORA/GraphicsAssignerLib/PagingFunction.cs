using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PathNumberMapViewer = PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// ASSIGNER FUNCTION - Support for function buttons. For example, a group of scribbles may exceed the number of 
    /// scribbles on the Scribble Panel and a set of buttons to navigate through different scribbles might be useful.
    /// It can get more subtle than a simple navigation panel because there may be a choice to group destinations, 
    /// sources etc.
    /// </summary>
    public class PagingFunction : AssignerFunction, IPagingFunction
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("PagingFunction");

        /// <summary>
        /// A list of function groups, each member of each group gets told to change the page start
        /// </summary>
        private readonly List<BusPageFunctionGroup> _groups = new List<BusPageFunctionGroup>();

        /// <summary>
        /// Protects the _groups
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Offset added to the page start sent to the switch when paging the selected destination location
        /// rather than the configured default location
        /// </summary>
        public const int DryPageOffset = 10000;

        /// <summary>
        /// Maps display numbers to regular numbers for the location currently in use
        /// </summary>
        private Dictionary<int, int> _displayToRegular;

        /// <summary>
        /// Which location is currently driving the disc buttons?
        /// </summary>
        private AssignerRegularity _usedLocation;

        /// <summary>
        /// The default location derived from the one passed in on the Ctor
        /// </summary>
        private readonly AssignerRegularity _configuredBusLocation;

        /// <summary>
        /// When paging selected destinations, what was the location of the selected destinations?
        /// </summary>
        private readonly AssignerRegularity _selectedDestLocation;

        /// <summary>
        /// When set, the only location this paging switch may use
        /// </summary>
        private AssignerRegularity? _fixedLocation;

        /// <summary>
        /// When active, which bsu/src/dest is at the top of the current page?
        /// </summary>
        private RegularAndRegularity _visibleActivePath;

        /// <summary>
        /// The form of the name displayed in the rotary button area of the control (the paging info)
        /// </summary>
        private readonly StringDisplayAssignerFunction _pageTurningFn;

        /// <summary>
        /// The number of rotary positions this paging switch will provide
        /// </summary>
        private readonly int _pageSize;

        /// <summary>
        /// The display number of the first item on the current page
        /// </summary>
        private int _firstItem;

        private readonly string _pagingLabel;

        // ReSharper disable once UnusedMember.Global
        public FunctionId RangeFunctionId => _pageTurningFn.Id;

        /// <summary>
        /// True whenever the location in use is not the configured one; it turns on the offset in
        /// sent page values and the '*' prefix in the description.
        /// </summary>
        private bool ApplyTheDryOffset => _usedLocation != _configuredBusLocation;

        public PagingFunction(string name, AssignerRegularity regularity, int regular, int index,
           string label, AssignerRegularity busRegularity, string rangeFunctionName,
           LedColourType funcColour = LedColourType.NotSet, int pageSize = 1, bool fixedRegularity = false)
           : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch)
        {
            // With a fixed location, SetBusLocation refuses any other location, so
            // selected-destination paging is then limited to this location.
            _fixedLocation = fixedRegularity ? busRegularity : (AssignerRegularity?) null;
            _pageSize = pageSize;
            _pagingLabel = label;

            _selectedDestLocation = busRegularity.ToDry();
            _configuredBusLocation = busRegularity.FromDry();
            _usedLocation = busRegularity;
            _displayToRegular = GetPagesFor(_usedLocation);

            PathNumberMapViewer.PathNumMapViewer.TheViewer.MapChanged += TheViewerMapChanged;

            _pageTurningFn = new StringDisplayAssignerFunction(rangeFunctionName, regularity, regular, index, null, new[] { label });

            if (funcColour != LedColourType.NotSet)
            {
                SetBaseColour(funcColour, true);
                _pageTurningFn.SetBaseColour(funcColour, true);
            }

            // The constructor always starts at display number 1 in the location passed in, which
            // may be the dry form and so already carry the offset.
            SetPageStart(1);
            UpdateDescription();
        }

        private Dictionary<int, int> GetPagesFor(AssignerRegularity busLocation)
        {
            return PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(busLocation);
        }

        private void TheViewerMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Map changes for other locations are ignored, since only the location in use feeds
            // the groups.
            if (e.Regularity == _usedLocation)
            {
                _displayToRegular = GetPagesFor(_usedLocation);

                bool handled = false;
                RegularAndRegularity tmp = _visibleActivePath;
                if (tmp != null)
                {   // specific item is in sight, check that it needs to be moved on the local panel
                    // If a tracked path is still visible, EnsureVisible may move to its new page;
                    // a full remap is done only when the page did not move.
                    handled = EnsureVisible(tmp.Regularity, tmp.Regular);
                }

                if (!handled)
                {   // Sort the display numbers out
                    UpdateMapping();
                }
            }
        }

        private void SetPageStart(int newPageStart)
        {
            _firstItem = newPageStart;
            // _firstItem keeps the plain start; only the value sent to displays carries the
            // offset.
            SendToDisplays(new IntValueEventArgs(ApplyTheDryOffset ? newPageStart + DryPageOffset : newPageStart));
        }

        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs ie = e as IntValueEventArgs;
            if (ie != null)
            {
                // Zero and negative values are rejected because display numbers start at 1.
                if (ie.IntValue <= 0)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Received input with invalid DisplayNumber {0}", ie.IntValue);
                    return;
                }
                HandleSelection(ie.IntValue);
                return;
            }
            Log.TraceEvent(TraceEventType.Error, 0, "Received Input value of unsupported type {0}", e.GetType());
        }

        internal string GetDefaultDescription()
        {
            StringBuilder sb = new StringBuilder();
            if (ApplyTheDryOffset)
            {
                sb.Append('*');
            }

            sb.Append(_pagingLabel);

            // A start below 1 means no page, as set by EnsureVisible when the item is missing; for
            // example label "Bus", start 9, page size 8 gives "Bus 9-16 ".
            if (_firstItem >= 1)
            {
                int startNum = _firstItem;
                int endNum = _firstItem + _pageSize - 1;
                sb.Append(' ').Append(startNum).Append('-').Append(endNum).Append(' ');
            }
            else
            {
                sb.Append("---");
            }

            return sb.ToString();
        }

        private bool TryGetDisplayNumber(int index, out int displayNumber)
        {
            displayNumber = -1;
            if (_firstItem < 1 || _displayToRegular == null)
            {
                return false;
            }

            // The group index is added to the page start without subtracting 1, so index 0 maps to
            // display number _firstItem.
            int key = index + _firstItem;
            // On a miss TryGetValue leaves the out value at 0 rather than -1.
            return _displayToRegular.TryGetValue(key, out displayNumber);
        }

        private void UpdateDescription()
        {
            _pageTurningFn.SendToDisplays(new TextValueEventArgs(GetDefaultDescription()));
        }

        public void RegisterGroup(BusPageFunctionGroup group)
        {
            // The lock only protects the list; UpdateGroup runs outside it so group callbacks are
            // not made while holding the lock.
            lock (_lock)
            {
                _groups.Add(group);
            }
            UpdateGroup(group);
        }

        internal bool SetBusLocation(AssignerRegularity busLocation)
        {
            bool ok = true;
            if (_usedLocation != busLocation)
            {
                // A refused location leaves both the location and the map unchanged, and the
                // method returns false.
                if (_fixedLocation.HasValue && _fixedLocation.Value != busLocation)
                {
                    ok = false;
                }
                else
                {
                    _usedLocation = busLocation;
                    _displayToRegular = GetPagesFor(_usedLocation);
                }
            }
            return ok;
        }

        private void ChangePage(int newPageStart)
        {
            // The page start is set before the mapping, because UpdateGroup reads _firstItem and
            // the location-dependent offset.
            SetPageStart(newPageStart);
            UpdateMapping();
            UpdateDescription();
        }

        private bool HandleSelection(int newPageStart)
        {
            // A manual page change stops following any tracked path, so map changes no longer pull
            // the page back to it.
            _visibleActivePath = null;

            AssignerRegularity regularity;
            if (newPageStart < DryPageOffset)
            {   // bit special - default location, (indicated by 1-10000 paging range) is the configured default
                regularity = _configuredBusLocation;
            }
            else
            {   // when displaying selected buses, the domain can switch after the buttons exist
                newPageStart -= DryPageOffset;
                regularity = _selectedDestLocation;
            }

            // The range is checked on the start with the offset removed, using the target
            // location's limits; an out-of-range page leaves everything unchanged.
            if (newPageStart < regularity.Min() || newPageStart > regularity.Max())
            {
                return false;
            }
            if (!SetBusLocation(regularity))
            {
                return false;
            }

            ChangePage(newPageStart);

            return true;
        }

        private void UpdateGroup(BusPageFunctionGroup group)
        {
            int regular = group.Id.Index;
            int displayNumber;
            if (TryGetDisplayNumber(regular, out displayNumber))
            {
                group.OnPageChanged(_usedLocation, displayNumber);
            }
            else
            {
                // With no display number, the group gets Unknown and -1.
                group.OnPageChanged(AssignerRegularity.NotSet, -1);
            }
        }

        private void UpdateMapping()
        {
            // The count and each item are read under separate locks, so groups added during the
            // loop are not visited.
            int count;
            lock (_lock)
            {
                count = _groups.Count;
            }
            for (int i = 0; i < count; i++)
            {
                BusPageFunctionGroup bpsg;
                lock (_lock)
                {
                    bpsg = _groups[i];
                }
                UpdateGroup(bpsg);
            }
        }

        public bool EnsureVisible(AssignerRegularity busRegularity, int busRegular)
        {
            bool recalculating = false;
            bool badLocation = false;
            bool moving = false;
            // A location that is neither configured nor dry is logged and false is returned, with
            // no change.
            if (busRegularity != _configuredBusLocation && busRegularity != _selectedDestLocation)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "EnsureVisible called on {0} with invalid regularity {1}", Id, busRegularity);
            }
            else
            {
                if (busRegularity != _usedLocation)
                {
                    badLocation = !SetBusLocation(busRegularity);
                    // A location switch forces a page change even if the start stays the same, so
                    // groups are remapped against the new map.
                    recalculating = true;
                }
                if (!badLocation)
                {
                    int displayNumber = PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(busRegularity, busRegular);
                    int newStart;
                    if (displayNumber != -1)
                    {
                        // Rounds down to the page holding the item; for example display 11 with
                        // page size 8 gives start 9.
                        newStart = (((displayNumber - 1) / _pageSize) * _pageSize) + 1;
                        _visibleActivePath = new RegularAndRegularity(busRegularity, busRegular);
                    }
                    else
                    {
                        // A missing item blanks a single-item page (start 0, shown as "---") but
                        // leaves a larger page where it is.
                        newStart = _pageSize == 1 ? 0 : _firstItem;
                        _visibleActivePath = null;
                    }

                    if (recalculating || newStart != _firstItem)
                    {
                        ChangePage(newStart);
                        moving = true;
                    }
                }
            }
            return moving;
        }

        string IPagingFunction.IdString()
        {
            return Id.ToString();
        }
    }
}
