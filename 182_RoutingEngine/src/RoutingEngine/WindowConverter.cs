/*
 * Holds route-publishing resources and a DomainHierarchy built from them. Setting UncheckAction
 * traces the change, stores the resources and calls ShowDevice. ShowDevice maps each entry to its
 * Domain, passes the domains to the PluginSettings delegate and wraps the result in a new
 * hierarchy, or uses null when there are no resources. SearchComponent counts sub-domains through
 * the context's ExitXmlFile lookup. Dispose clears the resources, the cache and the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    public class WindowConverter : IDisposable
    {
        private readonly FormProvider.RoutePublishingPlaceholder context;
        /// <summary>
        /// Factory delegate that turns the selected domains into OutputSettings; it is nulled on
        /// Dispose.
        /// </summary>
        private OutputSettings.PluginSettings domainsFactory;
        private RoutePublishingResources resources;
        /// <summary>
        /// Rebuilt by ShowDevice each time the resources are assigned.
        /// </summary>
        private DomainHierarchy domainsCache;

        internal WindowConverter(FormProvider.RoutePublishingPlaceholder context, OutputSettings.PluginSettings domainsFactory)
        {
            this.context = context;
            this.domainsFactory = domainsFactory;
        }

        FormProvider.RoutePublishingPlaceholder Context
        {
            get
            {
                return this.context;
            }
        }

        internal RoutePublishingResources UncheckAction
        {
            get
            {
                return resources;
            }
            // Every assignment, null included, rebuilds DomainsCache right away.
            set
            {
                Context.SortPlugin.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SessionResources.set_RoutingSubjects");
                this.resources = value;
                this.ShowDevice();
            }
        }

        /// <summary>
        /// Null when no resources are set; otherwise it returns the resources' own ExitXmlFile.
        /// </summary>
        public RoutingSubject[] ExitXmlFile
        {
            get
            {
                var current = this.UncheckAction;
                if (current == null)
                {
                    return null;
                }

                return current.ExitXmlFile;
            }
        }

        public ushort SearchComponent()
        {
            // The lookup is required even without resources, because its absence throws before the
            // null-resources check can return 0.
            var domains = this.Context.ExitXmlFile;

            if (domains == null)
            {
                throw new InvalidOperationException("Context has not provided a means to look-up domains.");
            }

            var current = this.resources;
            if (current == null)
            {
                return 0;
            }

            // The fold sums the sub-domain counts of all entries, an entry with none counting as 1.
            // Example: lengths 3 then 0 give 4. The cast to ushort truncates counts above 65535.
            return (ushort)current.Aggregate(0, (count, entry) =>
            {
                // Each entry's Domain address is queried with IoStyle.FromDisk and Signals.Normal.
                var subDomains = domains.GetSubDomains(
                    entry.Value.Address,
                    IoStyle.FromDisk,
                    Signals.Normal);

                if (subDomains.Length <= 0)
                {
                    return count + 1;
                }

                return count + subDomains.Length;
            });
        }

        internal DomainHierarchy DomainsCache
        {
            get
            {
                return this.domainsCache;
            }

            private set
            {
                this.domainsCache = value;
            }

        }

        /// <summary>
        /// Returns a new array of the cache's domains on each call, or null if no cache has been
        /// built.
        /// </summary>
        public RoutingDomain[] UncheckRegistry
        {
            get
            {
                var cache = this.DomainsCache;
                if (cache == null)
                {
                    return null;
                }

                return cache.ToArray();
            }
        }

        internal DomainHierarchy ShowDevice()
        {
            Context.SortPlugin.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SessionResources.RebuildRoutingDomainsCache");

            var domains = this.BuildDomains();

            // Assigning through the property keeps the stored cache and the returned value the
            // same, and null when the factory yields null.
            return this.DomainsCache = domains != null
                ? new DomainHierarchy(domains)
                : null;
        }

        private OutputSettings BuildDomains()
        {
            var current = this.UncheckAction;
            if (current == null)
            {
                return null;
            }

            // SelectDomain drops the RoutingSubject keys, so the factory sees only the Domain
            // values.
            return this.domainsFactory.Invoke(current.Select(SelectDomain));
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which does nothing because all clearing happens only
        /// when disposing is true.
        /// </summary>
        ~WindowConverter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        void Dispose(bool
            disposing)
        {
            if (disposing)
            {
                // Resources are cleared first, so the rebuild this setter triggers sees null
                // resources and returns before calling the factory, which is nulled last.
                this.UncheckAction = null;
                this.DomainsCache = null;
                this.domainsFactory = null;
            }
        }

        static Domain SelectDomain(KeyValuePair<RoutingSubject, Domain> entry)
        {
            return entry.Value;
        }
    }
}
