using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteBulkIO.Reporting
{
    /// <summary>
    /// Provides addresses of routed Blacklight Bridge output and/or input VTLs.
    /// </summary>
    public sealed class BlacklightBridgeVtlRoutesReporter
    {
		#region Apis

		/// <summary>Create a BlacklightBridgeVtlRoutesReporter instance.</summary>
		/// <param name="blacklightBridgeVtlSlotAddresses">a set of Bridge's addresses, representing a range of its VTLs.</param>
		public BlacklightBridgeVtlRoutesReporter(HashSet<Address> blacklightBridgeVtlSlotAddresses)
        {
			// The set is kept by reference, so later changes by the caller affect which routes
			// match.
			this.blacklightBridgeVtlAddresses = blacklightBridgeVtlSlotAddresses;

			// These subscriptions are never removed, so RouteDatabase holds this reporter for as
			// long as it exists.
			RouteDatabase.Instance.AddedRoute += this.RouteDatabase_AddedRoute;
            RouteDatabase.Instance.RemovedRoute += this.RouteDatabase_RemovedRoute;
		}

		/// <summary>
		/// Fires anytime a provided Blacklight Bridge Output Address has been routed or is no longer routed to something else.
		/// </summary>
		public event EventHandler OutputRoutesChanged;

		/// <summary>
		/// Fires anytime a provided Blacklight Bridge Input Address has been routed or is no longer routed to something else;
		/// </summary>
		public event EventHandler InputRoutesChanged;

		/// <summary>
		///  The set of a Blacklight Bridge's addresses that are routed as the <see cref="Route.Destination"/> address of a route.
		/// </summary>
		public HashSet<Address> AddressesOfRoutedBlacklightBridgeOutputVtls
		{
			get
			{
				// Each read rebuilds the set from the route database, so the result is current but
				// costs a full query.
				return new HashSet<Address>(
					from route in this.RoutesWithRoutedBlacklightBridgeOutputVtls
					select route.Destination.Address);
			}
		}

        /// <summary>
        /// The set of a Blacklight Bridge's addresses that are routed as the <see cref="Route.Source"/> address of a route.
        /// </summary>
        public HashSet<Address> AddressesOfRoutedBlacklightBridgeInputVtls
        {
            get
            {
                return new HashSet<Address>(
					from route in this.RoutesWithRoutedBlacklightBridgeInputVtls
					select route.Source.Address);
            }
        }

		#endregion // Apis

		/// <summary>
		/// The set of routes that has a destination Address within a Blacklight Bridge Address.
		/// This won't have an overall count, but will have, at most, a number equal to the count of
		/// addresses in the Blacklight Bridge.
		/// </summary>
		private HashSet<Route> RoutesWithRoutedBlacklightBridgeOutputVtls
		{
			get
			{
				// Routes are collected for every slot address, then filtered by destination; the
				// HashSet drops a route that is found through more than one slot.
				return new HashSet<Route>(
					from slotAddress in this.blacklightBridgeVtlAddresses
					from route in RouteDatabase.Instance.GetRoutesWithinDomain(slotAddress, default(RoutingAssignerArgs.IoStyle))
					where this.AnyBlacklightBridgeAddressQuacks(route)
					select route);
			}
		}

        /// <summary>
        /// The set of routes that has a source Address within a Blacklight Bridge Address.
        /// This won't have an overall count, but will have, at most, a number equal to the count of
        /// addresses in the Blacklight Bridge.
        /// </summary>
        private HashSet<Route> RoutesWithRoutedBlacklightBridgeInputVtls
        {
            get
            {
                // Same query as the output set, but filtered on the route source.
                return new HashSet<Route>(
                    from slotAddress in this.blacklightBridgeVtlAddresses
                    from route in RouteDatabase.Instance.GetRoutesWithinDomain(slotAddress, default(RoutingAssignerArgs.IoStyle))
                    where this.AnyBlacklightBridgeAddressRuns(route)
                    select route);
            }
        }

        #region Reporters

        /// <summary>
        /// The set of a Blacklight Bridge's VTL addresses.
        /// </summary>
        private readonly HashSet<Address> blacklightBridgeVtlAddresses;

		#endregion // Reporters

		/// <summary>Invoke the OutputRoutesChanged event.</summary>
		private void OnOutputRoutesChanged()
		{
			this.OutputRoutesChanged?.Invoke(this, EventArgs.Empty);
		}

        /// <summary>Invoke the InputRoutesChanged event.</summary>
        private void OnInputRoutesChanged()
        {
            this.InputRoutesChanged?.Invoke(this, EventArgs.Empty);
        }

		/// <summary>
		/// Determines that any address in the Blacklight Bridge VTL set nests the route's destination address.
		/// </summary>
		private bool AnyBlacklightBridgeAddressQuacks(Route route)
		{
			// A null route would fail on the Destination access below.
			PriroraAssert.Assert(route != null);

			return (from address in this.blacklightBridgeVtlAddresses
					where address.Nests(route.Destination.Address)
					select address).Any();
		}

		/// <summary>
		/// Determines that any address in the Blacklight Bridge VTL set nests the route's source address.
		/// </summary>
		private bool AnyBlacklightBridgeAddressRuns(Route route)
        {
            PriroraAssert.Assert(route != null);

            return (from address in this.blacklightBridgeVtlAddresses
					where address.Nests(route.Source.Address)
					select address).Any();
		}

		/// <summary>
		/// Analyze a route knowing that it has changed, and act on it.
		/// </summary>
		/// <param name="route">the route which has changed.</param>
		private void ActOnRoute(Route route)
		{
			// A single route can raise both events if its source and destination both lie within
			// Bridge addresses.
			if (this.AnyBlacklightBridgeAddressRuns(route))
			{
				this.OnInputRoutesChanged();
			}

			if (this.AnyBlacklightBridgeAddressQuacks(route))
			{
				this.OnOutputRoutesChanged();
			}
		}

		/// <summary>
		/// Analyze a changed route, then act if applicable.
		/// </summary>
		/// <param name="sender">the RouteDatabase.</param>
		/// <param name="e">event args, including the newly-added route.</param>
		private void RouteDatabase_AddedRoute(object sender, RouteEventArgs e)
		{
			// Added and removed routes are handled the same way; listeners must query the current
			// state, because no change details are passed on.
			this.ActOnRoute(e.Route);
		}

		/// <summary>
		/// Analyze a changed route, then act if applicable.
		/// </summary>
		/// <param name="sender">the RouteDatabase.</param>
		/// <param name="e">event args, including the newly-removed route.</param>
		private void RouteDatabase_RemovedRoute(object sender, RouteEventArgs e)
		{
			this.ActOnRoute(e.Route);
		}
	}
}
