namespace ChannelView.ViewModels.Live.Common
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

    using PRIRORA.Severity;

    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;

    #endregion

    /// <summary>
    ///     A class to control a raster of contiguous groups of on/off buttons.
    /// </summary>
    /// <remarks>
    ///     A raster of contiguous groups of on/off buttons is made up of red buttons and dry buttons and a raster of names that identify the buttons.
    ///     Additionally the raster can have titles for each column and line and the red button group can have a title.
    /// </remarks>
    public class GroupRasterControlViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        ///     The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("GroupRasterControlViewModel", SourceLevels.Verbose);

        /// <summary>
        ///     If true this instance will also control a raster of names.
        /// </summary>
        private readonly bool hasDryItems;

        /// <summary>
        ///     The values currently assigned to the Items.
        /// </summary>
        private List<int> mappedItems;

        /// <summary>
        ///     The values currently assigned to the DryItems.
        /// </summary>
        private List<int> mappedDryItems;

        /// <summary>
        ///     A function that wraps a delegate into an event handler that passes the sender's values to it.
        /// </summary>
        /// <param name="wrapMethod">The delegate to wrap.</param>
        /// <param name="applyMapping">If true the wrapped method receives the mapped values without the occurences of -1.</param>
        /// <returns>The wrapped delegate.</returns>
        private static readonly Func<Action<List<int>>, bool, EventHandler> CreateValidatingRegularityChangedEventHandlerWrapper =
            (wrapMethod, applyMapping) => (sender, args) =>
            {
                var viewModel = sender as RegularityIntListViewModel;
                if (viewModel != null)
                {
                    // Only RegularityIntListViewModel senders reach the update; events from any
                    // other sender type are ignored.
                    UpdateMethodWithValidationWrapper(wrapMethod, viewModel, applyMapping);
                }
            };

        /// <summary>
        ///     The event that is raised whenever a new MappedItems value is present.
        /// </summary>
        private EventHandler mappedItemsChanged;

        /// <summary>
        ///     The event that is raised whenever a new MappedDryItems value is present.
        /// </summary>
        private EventHandler mappedDryItemsChanged;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GroupRasterControlViewModel" /> class.
        /// </summary>
        /// <param name="hasDryItems">If true this instance also controls a dry button group raster.</param>
        /// <param name="mapPathNums">If true the instance maps the values to their display numbers.</param>
        public GroupRasterControlViewModel(bool hasDryItems, bool mapPathNums)
        {
            // The lists start empty rather than null, so SequenceEqual in the setters always has a
            // list to compare against.
            mappedItems = new List<int>();
            mappedDryItems = new List<int>();
            this.hasDryItems = hasDryItems;

            // Add Items, DryItems.
            AddChildren(this.Items = new RegularityIntListViewModel(), this.DryItems = new RegularityIntListViewModel());

            // Handle changes.
            this.Items.RegularityChanged += CreateValidatingRegularityChangedEventHandlerWrapper(this.PublishItemsWithMapping, mapPathNums);
            // Both the regularity and the list changes of Items end in MappedItems; the two
            // publish targets differ only in name.
            this.Items.IntListChanged += CreateValidatingRegularityChangedEventHandlerWrapper(this.PublishItems, mapPathNums);

            // Without dry items, DryItems is still created and added as a child, but its changes
            // are never published.
            if (hasDryItems)
            {
                this.DryItems.RegularityChanged += CreateValidatingRegularityChangedEventHandlerWrapper(this.PublishDryItemsWithMapping, mapPathNums);
                this.DryItems.IntListChanged += CreateValidatingRegularityChangedEventHandlerWrapper(this.PublishDryItems, mapPathNums);
            }

            if (mapPathNums)
            {
                // This subscribes to a shared viewer and is never removed in this class, so the
                // viewer keeps this instance alive.
                PathNumMapViewer.TheViewer.MapChanged += this.PathNumberMapViewerOnMapChanged;
            }
        }

        #region Public Properties

        /// <summary>
        ///     Gets the loop control responsible for a raster of buttons.
        /// </summary>
        public RegularityIntListViewModel Items { get; }

        /// <summary>
        ///     Gets the loop control responsible for a raster of names that identify the buttons.
        /// </summary>
        public RegularityIntListViewModel DryItems { get; }

        /// <summary>
        ///     Gets the values currently assigned to the Items.
        /// </summary>
        public List<int> MappedItems
        {
            get
            {
                return this.mappedItems;
            }

            private set
            {
                // A null list is ignored, and an equal sequence raises no events, so repeated
                // updates with the same numbers stay quiet. The list is stored by reference, so
                // the caller must not change it afterwards.
                if (value != null && !value.SequenceEqual(this.mappedItems))
                {
                    this.mappedItems = value;
                    // The typed event fires before PropertyChanged, so its subscribers see the new
                    // value before any bindings refresh.
                    this.mappedItemsChanged?.Invoke(this, new IntListValueEventArgs(value));
                    this.OnPropertyChanged("MappedItems");
                }
            }
        }

        /// <summary>
        ///     Gets the values currently assigned to the DryItems.
        /// </summary>
        public List<int> MappedDryItems
        {
            get
            {
                return this.mappedDryItems;
            }

            private set
            {
                // Same rule as MappedItems: a null or equal sequence is ignored and the list is
                // stored by reference.
                if (value != null && !value.SequenceEqual(this.mappedDryItems))
                {
                    this.mappedDryItems = value;
                    this.mappedDryItemsChanged?.Invoke(this, new IntListValueEventArgs(value));
                    this.OnPropertyChanged("MappedDryItems");
                }
            }
        }

        /// <summary>
        ///     An event that is raised whenever a new MappedItems value is present.
        /// </summary>
        public event EventHandler MappedItemsChanged
        {
            add
            {
                EventHandler handler;
                EventHandler newHandler;
                EventHandler currentHandler = this.mappedItemsChanged;

                // The compare-exchange loop retries until no other thread has replaced the
                // delegate between the read and the write, so concurrent subscriptions are not
                // lost.
                do
                {
                    handler = currentHandler;
                    newHandler = (EventHandler)Delegate.Combine(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.mappedItemsChanged, newHandler, handler);
                }
                while (currentHandler != handler);
            }

            remove
            {
                EventHandler handler;
                EventHandler newHandler;
                EventHandler currentHandler = this.mappedItemsChanged;

                // The removal uses the same lock-free retry so that a concurrent add is not
                // overwritten.
                do
                {
                    handler = currentHandler;
                    newHandler = (EventHandler)Delegate.Remove(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.mappedItemsChanged, newHandler, handler);
                }
                while (currentHandler != handler);
            }
        }

        /// <summary>
        ///     An event that is raised whenever a new MappedDryItems value is present.
        /// </summary>
        public event EventHandler MappedDryItemsChanged
        {
            add
            {
                EventHandler handler;
                EventHandler newHandler;
                EventHandler currentHandler = this.mappedDryItemsChanged;

                // The same retry loop as MappedItemsChanged, applied to the dry event.
                do
                {
                    handler = currentHandler;
                    newHandler = (EventHandler)Delegate.Combine(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.mappedDryItemsChanged, newHandler, handler);
                }
                while (currentHandler != handler);
            }

            remove
            {
                EventHandler handler;
                EventHandler newHandler;
                EventHandler currentHandler = this.mappedDryItemsChanged;

                do
                {
                    handler = currentHandler;
                    newHandler = (EventHandler)Delegate.Remove(handler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.mappedDryItemsChanged, newHandler, handler);
                }
                while (currentHandler != handler);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Initializes the assigner controls created by this class using the passed <paramref name="assignerScope" />.
        /// </summary>
        /// <param name="assignerScope">The assigner scope that creates the assigner controls assigned to the current instance.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Items are always built in the scope; DryItems are built only when the instance has
            // dry items.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { this.Items, "Items" } });

            if (this.hasDryItems)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { this.DryItems, "DryItems" } });
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Handles <see cref="PathNumMapViewer.MapChanged" /> events.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event arguments.</param>
        /// <remarks>
        ///     Updates the <see cref="MappedItems" /> and <see cref="MappedDryItems" /> properties with all visible numbers.
        /// </remarks>
        private void PathNumberMapViewerOnMapChanged(object sender, AssignerRegularityEventArgs args)
        {
            UpdateMethodWithValidationWrapper(this.PublishItemsWithMapping, this.Items, true);
            // This runs even when hasDryItems is false, so a map change can fill MappedDryItems
            // from an unpublished DryItems list.
            UpdateMethodWithValidationWrapper(this.PublishDryItemsWithMapping, this.DryItems, true);
        }

        /// <summary>
        ///     Applies the passed method, with validation, for mapped values.
        /// </summary>
        /// <param name="method">The method to apply.</param>
        /// <param name="viewModel">The view model with the new values.</param>
        /// <param name="applyMapping">If true the values are mapped.</param>
        private static void UpdateMethodWithValidationWrapper(Action<List<int>> method, RegularityIntListViewModel viewModel, bool applyMapping)
        {
            // With mapping on but no regularity set yet, nothing is published, so MappedItems
            // keeps its previous value until a regularity arrives.
            if (applyMapping && viewModel.IntListRegularity != AssignerRegularity.NotSet)
            {
                // Only delete the disabled entries.
                IEnumerable<int> filteredValues = from i in viewModel.CurrentValue.Select(x => PathNumMapViewer.TheViewer.GetDisplayNumber(viewModel.IntListRegularity, x)) where i != -1 select i;

                Action<List<int>> action = method;
                // The SortedSet sorts and de-duplicates the display numbers, so raw values 5 and 7
                // that both map to 3 publish a single 3, and the order of the raw list does not
                // matter.
                action(new SortedSet<int>(filteredValues).ToList());
            }
            else
            {
                // With mapping on, an unset regularity publishes nothing, so raw values are never
                // published as display numbers.
                if (!applyMapping)
                {
                    // Without mapping the raw list is passed through as is, with no sorting,
                    // de-duplication or -1 removal.
                    method(viewModel.CurrentValue);
                }
            }
        }

        /// <summary>
        ///     Publishes the mapped Items.
        /// </summary>
        /// <param name="items">Items to publish.</param>
        private void PublishItemsWithMapping(List<int> items)
        {
            this.MappedItems = items;
        }

        /// <summary>
        ///     Publishes the Items.
        /// </summary>
        /// <param name="items">Items to publish.</param>
        private void PublishItems(List<int> items)
        {
            this.MappedItems = items;
        }

        /// <summary>
        ///     Publishes the mapped DryItems.
        /// </summary>
        /// <param name="items">Items to publish.</param>
        private void PublishDryItemsWithMapping(List<int> items)
        {
            this.MappedDryItems = items;
        }

        /// <summary>
        ///     Publishes the DryItems.
        /// </summary>
        /// <param name="items">Items to publish.</param>
        private void PublishDryItems(List<int> items)
        {
            this.MappedDryItems = items;
        }

        #endregion
    }
}
