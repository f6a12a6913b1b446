using System.Runtime.Serialization;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// One route that the auto-route query service offers for a subject; a client hands it back
	/// unchanged to the auto-routing service to make it.
	/// </summary>
	[DataContract]
	public class AutoRoute
	{
	}
}
