using System;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Represents a pair of a domain ID and its routes.
   /// </summary>
   /// <typeparam name="T">
   ///    The type of <see cref="DomainID" />.
   /// </typeparam>
   public sealed class DomainInformation<T> : EventArgs where T : class, StreamSerializerAspectToken
   {
      /// <summary>
      /// Fields are readonly, but the routes array is stored and returned by reference, so its
      /// elements can still be changed by whoever holds it.
      /// </summary>
      private readonly T domainID;
      private readonly Route[] routes;

      /// <summary>
      ///    Instantiates a new <see cref="DomainInformation{T}" />.
      /// </summary>
      /// <param name="domainID">
      ///    The ID.
      /// </param>
      /// <param name="routes">
      ///    The node legs.
      /// </param>
      public DomainInformation(T domainID, Route[] routes) {
         this.domainID = domainID;
         this.routes = routes;
      }

      /// <summary>
      ///    Gets the domain ID.
      /// </summary>
      /// <value>
      ///    The domain ID.
      /// </value>
      public T DomainID { get { return domainID; } }

      /// <summary>
      ///    Gets the node legs.
      /// </summary>
      /// <value>
      ///    The node legs.
      /// </value>
      public Route[] Routes { get { return routes; } }
   }
}
