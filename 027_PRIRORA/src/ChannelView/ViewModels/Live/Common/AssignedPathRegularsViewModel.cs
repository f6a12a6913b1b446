using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace ChannelView.ViewModels.Live.Common
{
    /// <summary>
    /// This is an extended version of a list of integers
    /// what we do is: the mapped properties are the same as the normal ones, however it is
    /// kind of reversed. In the non-mapped version, the pathnumbers are combined and then stored
    /// in the lists. Now, in the mapped version we first store the pathnumbers whilst defining their
    /// regularities. Afterwards the mapping takes place.
    /// </summary>
    public class AssignedPathRegularsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Trace source named after this type.
        /// </summary>
        private static readonly SeverityTraceSource severityTraceSource = new SeverityTraceSource(nameof(AssignedPathRegularsViewModel));

        /// <param name="hasDryItems">If true, this object will have the capability of tracking separate 'DryItems' and 'MappedDryItems'</param>
        /// <param name="mapToPathNums">If true, 'MappedItems' map the regulars to path display numbers;
        /// regulars which are not defined in a path are filtered out.
        /// If this param is false, the regulars are passed on unmapped.</param>
        /// <param name="sortMappedProperties">If true, the mapped lists are sorted and freed of duplicates.</param>
        public AssignedPathRegularsViewModel(bool hasDryItems, bool mapToPathNums, bool sortMappedProperties)
        {
            // Both mapped lists start empty rather than null, so Count and SequenceEqual work
            // before the first change event.
            mappedItems = new List<int>();
            mappedDryItems = new List<int>();

            this.hasDryItems = hasDryItems;
            this.mapToPathNums = mapToPathNums;
            this.sortMappedProperties = sortMappedProperties;

            // DryItems is always created, even when hasDryItems is false; only its event
            // subscription and its control binding depend on the flag.
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                items = new RegularityIntListViewModel(),
                dryItems = new RegularityIntListViewModel(),
            });

            Items.IntListDisplayListChanged += ItemsChanged;
            if (hasDryItems)
            {
                DryItems.IntListDisplayListChanged += DryItemsChanged;
            }
            // The shared map viewer is subscribed to only when mapping or sorting is on, because
            // otherwise a map change leaves the output unaffected.
            if (mapToPathNums || sortMappedProperties)
            {
                PathNumMapViewer.TheViewer.MapChanged += MapChanged;
            }
        }

        public RegularityIntListViewModel Items { get { return items; } }

        public RegularityIntListViewModel DryItems { get { return dryItems; } }

        public List<int> MappedItems
        {
            get
            {
                return mappedItems;
            }
            private set
            {
                // A null value is ignored, and so is an equal sequence, so listeners only hear
                // about real content changes.
                if (value != null && !(value.SequenceEqual(mappedItems)))
                {
                    mappedItems = value;
                    if (MappedItemsChanged != null)
                    {
                        MappedItemsChanged(this, new IntListValueEventArgs(value));
                    }
                    OnPropertyChanged(nameof(MappedItems));
                }
            }
        }

        public List<int> MappedDryItems
        {
            get
            {
                return mappedDryItems;
            }
            private set
            {
                // The same rules as MappedItems: a null or unchanged list raises no events.
                if (value != null && !(value.SequenceEqual(mappedDryItems)))
                {
                    mappedDryItems = value;
                    if (MappedDryItemsChanged != null)
                    {
                        MappedDryItemsChanged(this, new IntListValueEventArgs(value));
                    }
                    OnPropertyChanged(nameof(MappedDryItems));
                }
            }
        }
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Items, "AssignedItems" }
            });

            // DryItems is bound only when it was enabled in the constructor.
            if (hasDryItems)
            {
                // Only if the DryItems object has been activated, build its control associations.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { DryItems, "AssignedDryItems" }
                });
            }
        }

        #region Event Handlers

        public event EventHandler MappedItemsChanged;

        public event EventHandler MappedDryItemsChanged;

        private void ItemsChanged(object sender, EventArgs e)
        {
            var items = sender as RegularityIntListViewModel;
            if (!(items is null))
            {
                MapRegularsChanged(items, SetMappedRegulars);
            }
        }

        private void DryItemsChanged(object sender, EventArgs e)
        {
            var items = sender as RegularityIntListViewModel;
            if (!(items is null))
            {
                MapRegularsChanged(items, SetMappedDryRegulars);
            }
        }

        /// <summary>
        /// A map change can alter display numbers for both lists, so both are recomputed; DryItems
        /// is recomputed even when hasDryItems is false.
        /// </summary>
        private void MapChanged(object source, EventArgs e)
        {
            MapRegularsChanged(Items, SetMappedRegulars);
            MapRegularsChanged(DryItems, SetMappedDryRegulars);
        }

        private void MapRegularsChanged(RegularityIntListViewModel items, Action<List<int>> setNums)
        {
            PathNumMapViewer pathNumMapViewer = null;
            List<int> nums;
            // Regulars with no display number come back as -1 and are dropped, so regulars 3 and 7
            // with only 3 mapped to display number 12 give [12].
            if (mapToPathNums && items.IntListRegularity != AssignerRegularity.NotSet)
            {
                pathNumMapViewer = PathNumMapViewer.TheViewer;
                nums = items.IntListDisplayList.Select(objectNumber => pathNumMapViewer.GetDisplayNumber(items.IntListRegularity, objectNumber)).Where(pathNum => pathNum != -1).ToList();
            }
            else
            {
                // When mapping is on but the regularity is None, nothing can be mapped and the
                // result is empty.
                if (!mapToPathNums)
                {
                    // Unmapped, the display list is passed on as it stands and is not copied.
                    nums = items.IntListDisplayList;
                }
                else
                {
                    nums = new List<int>();
                }
            }
            if (sortMappedProperties)
            {
                // Sorting also removes duplicates, so [5, 2, 5] becomes [2, 5].
                var sortedNums = new System.Collections.Generic.SortedSet<int>(nums);
                nums = sortedNums.ToList();
            }
            setNums(nums);
        }
        #endregion

        private void SetMappedRegulars(List<int> nums)
        {
            MappedItems = nums;
        }

        private void SetMappedDryRegulars(List<int> nums)
        {
            MappedDryItems = nums;
        }

        private readonly bool hasDryItems;

        private readonly bool mapToPathNums;

        private readonly bool sortMappedProperties;

        private List<int> mappedItems;

        private List<int> mappedDryItems;

        private readonly RegularityIntListViewModel items;

        private readonly RegularityIntListViewModel dryItems;
    }
}
