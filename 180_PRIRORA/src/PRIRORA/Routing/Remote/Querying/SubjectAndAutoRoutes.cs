using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// A subject of a query session with the auto-routes found for it.
	/// </summary>
	[DataContract]
	public class SubjectAndAutoRoutes
	{
		public SubjectAndAutoRoutes(Subject subject, AutoRoute[] autoRoutes)
		{
			Subject = subject;
			AutoRoutes = autoRoutes;
		}

		[DataMember]
		public Subject Subject { get; private set; }

		[DataMember]
		public AutoRoute[] AutoRoutes { get; private set; }
	}
}
