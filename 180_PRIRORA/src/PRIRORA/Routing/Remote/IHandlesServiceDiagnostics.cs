using System.ServiceModel;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Routing.Remote
{
	/// <summary>
	/// WCF Contract for a client's incoming message callbacks.
	/// </summary>
	public interface IHandlesServiceDiagnostics
	{
		/// <summary>
		/// Handles an incoming <see cref="MsgEventArgs"/>.
		/// </summary>
		/// <param name="message">The message that was received.</param>
		[OperationContract]
		void ProcessMessage(MsgEventArgs message);
	}
}
