/*
 * Applies batched domain network status changes to a query session. Batches of up to ten items are
 * handled at once: for every subject the session exposes, each result matching a changed Id gets
 * its online flag set, and all subjects that had matches are published in one call. Larger batches
 * only call FindTreeNodeAndAttachConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;


namespace RoutingEngine.ClientServices
{
	internal sealed class DomainStatusChangedHandler : SymbolSettingsGroupAttribute
	{
		public DomainStatusChangedHandler()
		{
		}

		public override bool AttachConnection(Type eventType)
		{
			return eventType == typeof (NetworkStatusEventArgs<Address>);
		}

		public override bool ClearServer
		{
			get { return true; }
		}

		public override bool DeployControl(IEnumerable<object> items, QuerySession session)
		{
			// Count() walks the whole sequence; 11 items return true and block later handlers
			// whose ClearServer is true, while 10 or fewer are published and return false.
			if (items.Count() > publishThreshold)
			{
				session.FindTreeNodeAndAttachConnection();
				return true;
			}

			//--- publish immediately
			PublishGroup(items, session);
			return false;
		}

		#region private

		private void PublishGroup(IEnumerable<object> items, QuerySession session)
		{
			var subjects = session.SplitAddinAndAttachConnection;
			if (subjects == null)
				return;

			var changes = items.OfType<NetworkStatusEventArgs<Address>>();
			var published = new List<SubjectAndQueryResults>();

			foreach (var pair in subjects)
			{
				var results = new List<RoutingQueryResult>();
				var subjectQuery = pair.Value;

				foreach (var change in changes)
				{
					var matches = subjectQuery.SaveBitmapAndAttachConnection(change.Id).ToArray();
					if (matches.Length != 0)
					{
						// Every status other than NetworkStatus.Online sets the flag to false.
						var isOnline = change.Status == NetworkStatus.Online;
						foreach (var result in matches)
						{
							result.IsOnline = isOnline;
						}
					}
					results.AddRange(matches);
				}

				// Subjects with no matching results are left out, and nothing is published when no
				// subject matched.
				if (results.Count > 0)
					published.Add(new SubjectAndQueryResults(pair.Key, results.ToArray(), subjectQuery.SaveConfigAndClearServer));
			}
			if (published.Count > 0)
				session.ExitAddinAndAttachConnection(published);
		}


		private const int publishThreshold = 10;

		#endregion
	}
}
