/*
 * A base for types that implement ISpecifiesRoutingBehaviour only in name: GetRoutingBehaviour,
 * reachable only through the interface, throws NotSupportedException for any source and
 * destination.
 */
using System;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
   internal abstract class RoutingBehaviourSpecifierBase : ISpecifiesRoutingBehaviour
   {
      RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(Address source, Address destination)
      {
         throw new NotSupportedException();
      }
   }
}
