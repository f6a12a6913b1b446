/*
 * Lists the domains at the other end of the first subject domain's routes as routing candidates,
 * and marks each one routable. Routes are fetched in the stored direction and one endpoint is
 * taken from each. Each endpoint is resolved to a domain through the affinity registry, and
 * endpoints that do not resolve are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Priority;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.RoutingAssignerArgs.ext;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public class WindowContextPaneSite : ActivitySerializerPaneSite
    {
        static Func<Address, Address> activeCancel;

        public WindowContextPaneSite(IEnumerable<Domain> childHandler) : base(childHandler)
        {
            
        }

        /// <summary>
        /// Reads SubjectDomains[0], so a site whose construction failed or left no subjects fails
        /// once enumeration starts; the iterator defers all work until then.
        /// </summary>
        public override IEnumerable<RoutingDomain> CleanTextFile()
        {
            IEnumerable<RoutingDomain> l = SortContext(SubjectDomains[0])
                                               .Select(ChangeGroup)
                                               .Select(activeCancel ?? (activeCancel = ChangeDrive))
                                               .Select(EditConfig)
                                               .OfType<Domain>()
                                               .Select(RebuildMethod);

            foreach (RoutingDomain v in l)
            {
                yield return v;
            }
        }

        private IEnumerable<Route> SortContext(Domain childHandler)
        {
            return UnregisterProcess.SortDockingPane.OrderTemplate(childHandler.Address,
                                                          DisconnectBookmark);
        }

        /// <summary>
        /// Takes the destination when DisconnectBookmark is SOURCE and the source for every other
        /// style.
        /// </summary>
        private Address ChangeGroup( Route childHandler )
        {
            return DisconnectBookmark == IoStyle.SOURCE
                        ? childHandler.Destination.Address
                        : childHandler.Source.Address;
        }

        /// <summary>
        /// I/O addresses resolve directly. Other addresses resolve their nesting address first and
        /// then look up the domain at the nester's address superimposed on the original; the result
        /// is null when the nester is unknown.
        /// </summary>
        private Domain EditConfig(Address childHandler)
        {
            if (childHandler.IsIO)
            {
                return OrderTreeNode.AffinityRegistry.Lookup(childHandler);
            }

            Domain l = OrderTreeNode.AffinityRegistry.Lookup(childHandler.CreateNester());

            if (l == null)
            {
                return null;
            }

            return OrderTreeNode.Domains.GetDomain(l.Address.SuperimposeOn(childHandler));
        }

        private static RoutingDomain RebuildMethod( Domain childHandler )
        {
            RoutingDomain l = NavigateActivator( childHandler, null );

            l.SubjectIsRoutable = true;

            return l;
        }

        /// <summary>
        /// Identity mapping, so this step passes addresses through unchanged.
        /// </summary>
        private static Address ChangeDrive(Address childHandler)
        {
            return childHandler;
        }
    }
}
