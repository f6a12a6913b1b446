/*
 * Keeps a host id and two resource sets, and builds analog window sets for both directions between
 * them. One window set has the sets in the given order and the other has them swapped. The
 * sequence is lazy, so each enumeration creates new WindowSetRegistryTree objects. Dispose clears
 * the set references.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;

namespace DualDomainRouting
{
    internal sealed class OutlineSiteRegistryTree : Utils.OutlineContextStubLoader
    {
        private readonly HostID hostId;
        private ResourceSetRegistryTree firstResourceSet;
        private ResourceSetRegistryTree secondResourceSet;

        public OutlineSiteRegistryTree(HostID hostId, ResourceSetRegistryTree firstResourceSet, ResourceSetRegistryTree secondResourceSet)
        {
            this.hostId = hostId;
            this.firstResourceSet = firstResourceSet;
            this.secondResourceSet = secondResourceSet;
        }

        WindowSetRegistryTree CreateForwardWindowSet()
        {
            return new WindowSetRegistryTree(hostId, Signals.Analog, firstResourceSet, secondResourceSet);
        }

        WindowSetRegistryTree CreateReverseWindowSet()
        {
            return new WindowSetRegistryTree(hostId, Signals.Analog, secondResourceSet, firstResourceSet);
        }

        /// <summary>
        /// Nothing is built until enumeration, and enumerating twice yields four distinct objects.
        /// After Dispose(true) both set fields are null, and those nulls are passed to the
        /// constructor.
        /// </summary>
        public IEnumerable<WindowSetRegistryTree> NavigateActivityAndTestStream()
        {
            yield return CreateForwardWindowSet();
            yield return CreateReverseWindowSet();
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block runs base.Dispose even if clearing the fields fails.
            try
            {
                if (disposing)
                {
                    firstResourceSet = null;
                    secondResourceSet = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
