/*
 * Merges the usage of every device reporter supplied by the imported providers into one cached
 * ResourcesUsage. The value is recomputed whenever any of those reporters raises UsageChanged. Its
 * own UsageChanged fires only when the combined value actually changes. The event accessors are
 * lock-free, so handlers can be added and removed from any thread.
 */
namespace PRIRORA.DualDomainRouting.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class AggregatedAllocatedResourcesUsageReporter : IReportsDualDomainResourcesUsage
    {
        private readonly HashSet<IReportsDualDomainDeviceResourcesUsage> _resourcesUsageReporters;
        private ResourcesUsage _usage = ResourcesUsage.None;
        private EventHandler _usageChangeHandlers;

        [ImportingConstructor]
        private AggregatedAllocatedResourcesUsageReporter([ImportMany]IEnumerable<IProvidesResourcesUsageReportersForAggregation> aggregatables)
        {
            // The HashSet removes reporters that more than one provider supplies, so each reporter
            // is subscribed once and counted once in Combine.
            _resourcesUsageReporters = new HashSet<IReportsDualDomainDeviceResourcesUsage>(
                aggregatables.SelectMany(a => a.Reporters));

            foreach (var resourcesUsageReporter in _resourcesUsageReporters)
            {
                resourcesUsageReporter.UsageChanged += HandleUsageChangeOfObservedResources;
            }

            // The first value is computed at construction. No one can have subscribed yet, so any
            // change from None raises the event with no handlers.
            UpdateCachedUsage();
        }

        public ResourcesUsage Usage
        {
            get { return _usage; }
            private set
            {
                // A recomputation that gives an equal value raises no event.
                if (_usage.Equals(value))
                {
                    return;
                }

                _usage = value;
                OnUsageChanged();
            }
        }

        public event EventHandler UsageChanged
        {
            add
            {
                EventHandler currentHandler = _usageChangeHandlers;
                EventHandler initialHandler;
                // Reads the handler, builds a new combined delegate, and swaps it in only if the
                // field still holds what was read. If another thread changed the field in between,
                // CompareExchange returns that newer value and the loop tries again with it.
                do
                {
                    initialHandler = currentHandler;
                    var replacementHandler = (EventHandler)Delegate.Combine(initialHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _usageChangeHandlers, replacementHandler, initialHandler);
                }
                while (ReferenceEquals(currentHandler, initialHandler) == false);
            }
            remove
            {
                EventHandler currentHandler = _usageChangeHandlers;
                EventHandler initialHandler;
                do
                {
                    initialHandler = currentHandler;
                    // Delegate.Remove leaves the list unchanged when the handler is not in it. It
                    // removes only the last occurrence of a handler that was added more than once.
                    var replacementHandler = (EventHandler)Delegate.Remove(initialHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _usageChangeHandlers, replacementHandler, initialHandler);
                }
                while (ReferenceEquals(currentHandler, initialHandler) == false);
            }
        }

        private void HandleUsageChangeOfObservedResources(object sender, EventArgs eventArgs)
        {
            UpdateCachedUsage();
        }

        private void UpdateCachedUsage()
        {
            // Each update combines all reporters again, not just the one that changed.
            Usage = ResourcesUsage.Combine(_resourcesUsageReporters.Select(r => r.Usage));
        }

        private void OnUsageChanged()
        {
            // Copying to a local first means a removal on another thread that clears the field
            // cannot cause a null call between the check and the invoke.
            var handlers = _usageChangeHandlers;
            if (handlers != null)
            {
                handlers(this, EventArgs.Empty);
            }
        }
    }
}
