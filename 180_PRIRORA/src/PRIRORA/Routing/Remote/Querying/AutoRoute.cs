using System.Runtime.Serialization;
using PRIRORA.SolraLor;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// One route that the auto-route query service offers for a subject; a client hands it back
	/// unchanged to the auto-routing service to make it.
	/// </summary>
	[DataContract]
	public class AutoRoute
	{
		/// <summary>
		/// The address of the subject the route is made for.
		/// </summary>
		[DataMember]
		public Address Subject { get; set; }

		/// <summary>
		/// The address the subject is routed with.
		/// </summary>
		[DataMember]
		public Address Target { get; set; }
	}
}
