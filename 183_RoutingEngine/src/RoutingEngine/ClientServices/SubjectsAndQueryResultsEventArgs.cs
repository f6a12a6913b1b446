/*
 * Event arguments that carry per-subject query results; the getter returns a new shallow copy of
 * the array on each call, so callers cannot replace stored elements.
 */
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using System;

namespace RoutingEngine.ClientServices
{
	public class SubjectsAndQueryResultsEventArgs : EventArgs
	{
		private readonly SubjectAndQueryResults[] results;
		public SubjectsAndQueryResultsEventArgs(SubjectAndQueryResults[] results)
		{
			this.results = results;
		}

		public SubjectAndQueryResults[] SubjectsAndQueryResults
		{
			get
			{
				return (SubjectAndQueryResults[])results.Clone();
			}
		}
	}
}
