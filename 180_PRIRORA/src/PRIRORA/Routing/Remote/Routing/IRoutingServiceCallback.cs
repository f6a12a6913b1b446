using System.ServiceModel;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Routing.Remote.Routing
{
	/// <summary>
	/// WCF Callback contract through which a routing service sends its messages back to a client.
	/// </summary>
	public interface IRoutingServiceCallback
	{
		/// <summary>
		/// Handles an incoming <see cref="MsgEventArgs"/>.
		/// </summary>
		/// <param name="message">The message that was received.</param>
		[OperationContract]
		void ProcessMessage(MsgEventArgs message);
	}
}
