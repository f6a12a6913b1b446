/*
 * Abstract base implementing ISpecifiesRoutingBehaviour explicitly; its GetRoutingBehaviour,
 * reachable only through the interface, throws NotSupportedException for any source and
 * destination.
 */
using System;

using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    abstract class DockingPaneResolverConditionSet : ISpecifiesRoutingBehaviour
    {
        protected DockingPaneResolverConditionSet()
        {
        }

        RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Address dest)
        {
            throw new NotSupportedException();
        }
    }
}
