/*
 * Builds objects that describe a set of domains together with an I/O style. CloseActivity narrows
 * the given domains through the template's domains manager, maps each one through the manager's
 * redirector and derives the style from the results. GenerateContext creates an instance with no
 * domains. The views return addresses or aliases of the domains. Disposal nulls the domain array,
 * after which the views return empty sequences and EditPartition is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Describes a set of redirected domains together with their I/O style,
    /// telling the frame to update the context for these domains.
    /// </summary>
    public class StreamEventArgsServerLayout : StubInfoServerLayout
    {
        private readonly IoStyle
            ioStyle;

        private Domain[]
            domains;

        private StreamEventArgsServerLayout(
            Domain[] domains,
            IoStyle ioStyle)
        {
            Domains
                = domains;
            this.ioStyle = ioStyle;
        }

        public static StreamEventArgsServerLayout
            CloseActivity(
            IEnumerable<Domain> domains,
            TemplateListServerLayout template)
        {
            DomainsManager manager;
            manager = template.UncheckMethod.Domains;
            Domain[] knownDomains;
            knownDomains = BitmapServiceServerLayout.LoadPage(domains, manager)
                                      .ToArray();
            // Returns null when LoadPage keeps no domains for this manager, before any redirection
            // takes place.
            if (knownDomains.Length == 0)
                return null;

            IRedirectsDomains redirector;
            redirector = manager.Redirector;
            Domain[] redirectedDomains;
            redirectedDomains
                = ToolboxOptionsServerLayout.LoadPage(
                    knownDomains
                    .Select(delegate(Domain domain)
                    {
                        // Each known domain is replaced by the domain the redirector returns for
                        // its address. The sequence then passes through
                        // ToolboxOptionsServerLayout.LoadPage before it is turned into an array.
                        return redirector.GetRedirectedDomain(domain.Address);
                    }))
                    .ToArray();

            IoStyle style;
            style
                = BookmarkServiceServerLayout.DisconnectAspect(
                    redirectedDomains);
            // A default style from DisconnectAspect also yields null instead of an instance, so
            // callers of CloseActivity must check for null in both cases.
            if (style == default(IoStyle))
                return null;

            return new StreamEventArgsServerLayout(
                redirectedDomains,
                style);
        }

        public static StreamEventArgsServerLayout GenerateContext(
            IoStyle ioStyle)
        {
            // Passes an empty array rather than null, so the address views yield empty sequences
            // and EditPartition is false.
            return new StreamEventArgsServerLayout(new Domain[0],
                                        ioStyle);
        }

        /// <summary>
        /// Gets the described domains.
        /// </summary>
        public Domain[] Domains
        {
            get
            {
                return domains;
            }
            private set
            {
                domains = value;
            }
        }

        /// <summary>
        /// Gets the addresses of the described domains.
        /// </summary>
        public IEnumerable<Address>
            IncreaseOptions
        {
            get
            {
                // Both factories pass an array, so Domains becomes null only through disposal.
                if (Domains == null)
                    return Enumerable.Empty<Address>();

                return Domains.Select(GetAddress);
            }
        }

        /// <summary>
        /// Gets the aliases of the described domains, or their addresses where
        /// a domain has no alias.
        /// </summary>
        public IEnumerable<Address>
            OrderActivator
        {
            get
            {
                if (Domains == null)
                    return Enumerable.Empty<Address>();

                return Domains.Select(GetAliasOrAddress);
            }
        }

        public IoStyle EnableMemory
        {
            get
            {
                return ioStyle;
            }
        }

        /// <summary>
        /// returns true when this instance describes at least one domain.
        /// </summary>
        public Boolean EditPartition
        {
            get
            {
                return Domains != null && Domains.Length > 0;
            }
        }

        protected override void ConnectProject(Boolean disposing)
        {
            try
            {
                if (disposing)
                    Domains = null;
            }
            finally
            {
                base.ConnectProject(disposing);
            }
        }

        private static Address GetAddress(Domain domain)
        {
            return domain.Address;
        }

        private static Address GetAliasOrAddress(Domain domain)
        {
            Address alias;
            alias
                = domain.Aliasing;
            // Domain.NoAlias marks a domain without an alias. For example, a domain whose Aliasing
            // equals NoAlias reports its own Address here.
            return alias !=
                   Domain.NoAlias
                       ? alias
                       : domain.Address;
        }
    }
}
