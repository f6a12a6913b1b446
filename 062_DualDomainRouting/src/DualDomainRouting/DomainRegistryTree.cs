/*
 * Combines the resource usage of every reporter exposed by all imported providers into one shared
 * value, raising UsageChanged only when that combined value changes. The constructor gathers the
 * reporters into a set, subscribes to each one's change event, then computes a first value. Any
 * later reporter event recomputes the combination from all reporters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DomainRegistryTree : IReportsDualDomainResourcesUsage
    {
        private readonly HashSet<IReportsDualDomainDeviceResourcesUsage> reporters;
        private ResourcesUsage usage = ResourcesUsage.None;

        [ImportingConstructor]
        private DomainRegistryTree([ImportMany] IEnumerable<IProvidesResourcesUsageReportersForAggregation> reporterProviders)
        {
            // The HashSet keeps a reporter exposed by several providers only once, so its change
            // event gets a single handler.
            reporters = new HashSet<IReportsDualDomainDeviceResourcesUsage>(reporterProviders.SelectMany(GetReporters));
            foreach (var item in reporters)
            {
                item.UsageChanged += OnReporterUsageChanged;
            }

            // No one can have subscribed yet, so this first computation raises no event even if it
            // differs from None.
            UpdateUsage();
        }

        private void OnReporterUsageChanged(object sender, EventArgs e)
        {
            UpdateUsage();
        }

        private void UpdateUsage()
        {
            // Every reporter's current usage is reread and combined, not only the sender's.
            Usage = ResourcesUsage.SortForm(reporters.Select(GetUsage));
        }

        #region implemented members of IReportsDualDomainResourcesUsage
        /// <summary>
        /// An equal value returns early, so recomputations that change nothing raise no event.
        /// </summary>
        public ResourcesUsage Usage { get { return usage; } private set { if (usage.Equals(value)) { return; } usage = value; OnUsageChanged(); } }
        public event EventHandler UsageChanged;
        #endregion

        private void OnUsageChanged()
        {
            // The local copy keeps the null check and the call on the same delegate even if a
            // handler is removed in between.
            var handler = UsageChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static IEnumerable<IReportsDualDomainDeviceResourcesUsage> GetReporters(IProvidesResourcesUsageReportersForAggregation provider)
        {
            return provider.Reporters;
        }

        private static ResourcesUsage GetUsage(IReportsDualDomainDeviceResourcesUsage reporter)
        {
            return reporter.Usage;
        }
    }
}
