using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// A subject of a query session with its query results and the id of the results cache they
	/// came from.
	/// </summary>
	[DataContract]
	public class SubjectAndQueryResults
	{
		public SubjectAndQueryResults(Subject subject, RoutingQueryResult[] queryResults, ulong resultsCacheId)
		{
			Subject = subject;
			QueryResults = queryResults;
			ResultsCacheId = resultsCacheId;
		}

		[DataMember]
		public Subject Subject { get; private set; }

		[DataMember]
		public RoutingQueryResult[] QueryResults { get; private set; }

		[DataMember]
		public ulong ResultsCacheId { get; private set; }
	}
}
