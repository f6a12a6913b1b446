using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using System;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Event args carrying query results; callers get a copy of the array so they cannot reorder or
	/// replace the stored entries, though the elements themselves are shared.
	/// </summary>
	public class MethodContextRegistryTree : EventArgs
	{
		private readonly SubjectAndQueryResults[] results;
		public MethodContextRegistryTree(SubjectAndQueryResults[] results)
		{
			this.results = results;
		}

		public SubjectAndQueryResults[] TestStream
		{
			get
			{
				return (SubjectAndQueryResults[])results.Clone();
			}
		}
	}
}
