using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    public sealed class QuerySubjects : IDisposable
    {
        /// <summary>
        /// I/O domains that participate in the query as subjects.
        /// </summary>
        private Domain[] subjectDomains;

        /// <summary>
        /// Addresses of I/O domains that are used to look up other matching I/O domains.
        /// </summary>
        private Address[] subjectAddresses;

        /// <summary>
        /// A single I/O style all the query's subjects belong to.
        /// </summary>
        private readonly IoStyle ioStyle;

        /// <summary>
        /// Generally, I/O domains would disregard the audio sample rate settings and use the one
        /// supplied via the context object. But there may be a case when the context does not
        /// provide a sample rate (e.g., the session object lacks it), in this situation the one set
        /// here is used.
        /// </summary>
        private SampleRate audioSampleRate;

        private QuerySubjects(Domain[] subjectDomains, IoStyle ioStyle)
        {
            PriroraAssert.Assert(subjectDomains != null);
            PriroraAssert.Assert(ioStyle != IoStyle.None);

            Domains = subjectDomains;
            this.ioStyle = ioStyle;
        }

        public static QuerySubjects BuildFromDomain(Domain subjectDomain, IRoutingContext routingContext)
        {
            var allDomains = routingContext.NetManager.Domains;

            if (!subjectDomain.FilterAliasedIn(allDomains))
                return null;

            var realDomain = allDomains.Redirector.GetRedirectedDomain(subjectDomain.Address);

            return new QuerySubjects(new[] { realDomain }, realDomain.Address.IOStyle)
            {
                AudioSampleRate = routingContext.NetManager
                    .GetCommonAudioSampleRate(new[] { realDomain })
            };
        }

        public static QuerySubjects BuildFromDomains(IEnumerable<Domain> subjectDomains, IRoutingContext routingContext)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(subjectDomains != null);

            var domains = routingContext.NetManager.Domains;

            var realDomains = subjectDomains.FilterAliasedIn(domains).ToArray();
            if (realDomains.Length == 0)
                return null;

            var redirector = domains.Redirector;

            var redirectedSubjectDomains = realDomains.Select(domain => redirector.GetRedirectedDomain(domain.Address))
                .WhereNotNull().ToArray();
            var ioStyle = redirectedSubjectDomains.ExtractCommonIoStyle();

            if (ioStyle == IoStyle.None)
                return null;

            return new QuerySubjects(redirectedSubjectDomains, ioStyle)
            {
                AudioSampleRate = routingContext.NetManager
                    .GetCommonAudioSampleRate(redirectedSubjectDomains, out var rates)
            };
        }

        /// <summary>
        /// Check whether a further routing query must be raised or not.
        /// </summary>
        public bool Any => Domains is { Length: > 0 };

        /// <summary>
        /// Get an empty subject object.
        /// </summary>
        /// <param name="ioStyle">I/O style of the empty subject.</param>
        public static QuerySubjects GetEmpty(IoStyle ioStyle)
        {
            PriroraAssert.Assert(ioStyle != IoStyle.None);

            return new QuerySubjects(Array.Empty<Domain>(), ioStyle);
        }

        /// <summary>
        /// I/O domains that are subject to routing and participate in the query as subjects.
        /// </summary>
        /// <remarks>
        /// This enumeration does not ensure uniqueness of its domains.
        /// </remarks>
        public Domain[] Domains
        {
            get => this.subjectDomains;
            private set => this.subjectDomains = value;
        }

        /// <summary>
        /// Addresses of I/O domains that could potentially govern the query's
        /// routing parameters.
        /// </summary>
        /// <remarks>
        /// This enumeration does not ensure uniqueness of its addresses.
        /// </remarks>
        public IEnumerable<Address> Addresses => Domains?.Select(domain => domain.Address) ?? Enumerable.Empty<Address>();

        /// <summary>
        /// Addresses of I/O domains that should be used to retrieve
        /// other matching I/O domains.
        /// </summary>
        internal IEnumerable<Address> LookupAddresses
        {
            get
            {
                subjectAddresses ??= (Domains?.Select(domain =>
                {
                    var alias = domain.Aliasing;

                    return alias == Domain.NoAlias ? domain.Address : alias;
                }) ?? Enumerable.Empty<Address>())
                    .ToArray();

                return subjectAddresses;
            }
        }

        /// <summary>
        /// An I/O style all query subjects belong to.
        /// </summary>
        public IoStyle IOStyle => this.ioStyle;

        /// <summary>
        /// Session's audio sample rate, may be null.
        /// </summary>
        /// <remarks>Include this field into routing query, if available.</remarks>
        public SampleRate AudioSampleRate
        {
            get => this.audioSampleRate;
            private set => this.audioSampleRate = value;
        }

        /// <summary>
        /// Release any unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Release unmanaged resources.
        /// </summary>
        /// <param name="disposing">Indicates that explicit clean is needed.</param>
        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            Domains = null;
        }
    }
}
