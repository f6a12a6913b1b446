/*
 * Abstract base for query and response view models. It creates a range selector as a child and
 * wires that selector's event to the abstract RemoveClientAndTestStream. It exposes a
 * SelectionsChanged event that derived classes raise through SaveActivityAndTestStream, and it
 * stores an auto-select mode and the last selected list for code in the same assembly.
 */
namespace Routing.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using PRIRORA.UIFramework;
    using Utils;
    using System.Threading;

    /// <summary>
    /// A base class for the response and query view models
    /// </summary>
    public abstract class ToolboxConverterRegistryTree : ViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxConverterRegistryTree"/> class
        /// </summary>
        protected ToolboxConverterRegistryTree()
        {
            // The field is assigned inside the AddChildren argument, so the selector is registered
            // as a child and stored in one step.
            this.AddChildren(
                this.rangeSelector = new OutlineStackRegistryTree());

            // The handler dispatches to the derived override of the abstract method. It runs only
            // when the selector raises the event, not during construction.
            rangeSelector.messageMapAndcancelInitialized += this.RemoveClientAndTestStream;
        }

        protected void SaveActivityAndTestStream()
        {
            // The delegate is copied to a local so that a concurrent unsubscribe cannot null it
            // between the check and the call.
            var setup = this.selectionsChanged;
            if (setup != null)
            {
                setup(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the range selector
        /// </summary>
        public OutlineStackRegistryTree RangeSelector
        {
            get
            {
                return rangeSelector;
            }
        }

        /// <summary>
        /// Plain storage with no change notification. Assigning it does not raise
        /// SelectionsChanged.
        /// </summary>
        internal ClientResolverRegistryTree ResultsAutoSelectMode
        {
            get { return resultsAutoSelectMode; }
            set {resultsAutoSelectMode = value; }
        }

        /// <summary>
        /// The last selected query results.
        /// </summary>
        internal IList<ToolboxDictionaryRegistryTree> LastSelectedList
        {
            // Also plain storage. The list reference is kept as given and may be null.
            get { return lastSelectedList; }
            set {lastSelectedList = value; }
        }

        internal abstract void QuoteDiskAndTestStream();

        internal abstract void SelectMenuAndTestStream();

        internal abstract void DisposeTemplateAndTestStream(ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>> results);

        internal abstract void ProcessSolutionAndTestStream();

        internal abstract void RemoveClientAndTestStream(object urlList, EventArgs cancelInitialized);

        /// <summary>
        /// Readonly and assigned only in the constructor, so RangeSelector always returns the same
        /// instance.
        /// </summary>
        private readonly OutlineStackRegistryTree rangeSelector;

        private EventHandler selectionsChanged;

        private ClientResolverRegistryTree resultsAutoSelectMode;

        private IList<ToolboxDictionaryRegistryTree> lastSelectedList;

        public event EventHandler SelectionsChanged
        {
            add
            {
                EventHandler original, comparand;

                // Compare-and-swap loop: the combined delegate is installed only if the field is
                // unchanged since it was read; otherwise the loop retries with the newer value, so
                // concurrent subscriptions are not lost.
                original = this.selectionsChanged;
                do
                {
                    comparand = original;
                    var value2 = (EventHandler)Delegate.Combine(comparand, value);
                    original = Interlocked.CompareExchange(ref this.selectionsChanged, value2, comparand);
                }
                while (original != comparand);
            }

            remove
            {
                EventHandler original, comparand;

                // The same retry loop for unsubscribing, using Delegate.Remove.
                original = this.selectionsChanged;
                do
                {
                    comparand = original;
                    var value2 = (EventHandler)Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref this.selectionsChanged, value2, comparand);
                }
                while (original != comparand);
            }
        }
    }
}
