/*
 * Private helpers for a partial subclass of the subject-domain token. They fetch routes for a
 * domain filtered by the token's side and pick the route end that matches that side. They also map
 * an address back to a domain through the affinity registry and build RoutingDomain entries marked
 * routable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using Utils.Extensions;

namespace PRIRORA.RoutingEngine
{
	public partial class BuilderQueueAspectToken : QueueDictionaryAspectToken
	{
		private static Func<Address, Address> syncObjectDisposed;

		public BuilderQueueAspectToken(IEnumerable<Domain> queryID)
			: base(queryID)
		{
		}

		private IEnumerable<Route> PrintWindow(Domain queryID)
		{
			return this.QuoteStub.DisableBookmark.ProcessPackage(
				queryID.Address, this.QuoteDeployment);
		}

		private Address CloneMenu(Route queryID)
		{
			// LHS takes the destination end; RHS and Unconnected both fall through to the source
			// end.
			return this.QuoteDeployment == IoStyle.LHS
				? queryID.Destination.Address
				: queryID.Source.Address;
		}

		private Domain SaveContext(Address queryID)
		{
			if (queryID.IsIO)
			{
				return this.SaveDialog.AffinityRegistry.Lookup(queryID);
			}

			// A non-IO address is looked up through its nester, and the found address is
			// superimposed on the original before the domain lookup; no affinity entry gives null.
			var l =
				this.SaveDialog.AffinityRegistry.Lookup(queryID.CreateNester());
			if (l == null)
			{
				return null;
			}

			return this.SaveDialog.Domains.GetDomain(
				l.Address.SuperimposeOn(queryID));
		}

		private static RoutingDomain ToggleMethod(Domain queryID)
		{
			var l = NavigateSolution(queryID, null);
			l.SubjectIsRoutable = true;
			return l;
		}

		private static Address ViewCondition(Address queryID)
		{
			return queryID;
		}
	}
}
