/*
 * Applies batched domain name changes to a query session. Batches of up to ten items are handled
 * at once: for every subject the session exposes, each result matching a changed Id gets the new
 * display name, and all subjects that had matches are published in one call. Larger batches skip
 * this work and only call FindTreeNodeAndAttachConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;


namespace RoutingEngine.ClientServices
{
	internal sealed class DomainNameChangedHandler : SymbolSettingsGroupAttribute
	{
		public DomainNameChangedHandler()
		{
		}


		public override bool ClearServer
		{
			get { return true; }
		}

		public override bool AttachConnection(Type eventType)
		{
			// Only the exact type matches, so subclasses of these event args are not picked up.
			return eventType == typeof (NameChangedEventArgs<Address>);
		}

		public override bool DeployControl(IEnumerable<object> items, QuerySession session)
		{
			// Example: 11 items exceed the threshold of 10 and return true, which makes Dispatch
			// skip later handlers whose ClearServer is true; 10 items are published here and
			// return false.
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

			// Items of other types are dropped; this lazy sequence is filtered again for each
			// subject.
			var changes = items.OfType<NameChangedEventArgs<Address>>();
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
						foreach (var result in matches)
						{
							result.DisplayName = change.NewName;
						}
					}
					results.AddRange(matches);
				}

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
