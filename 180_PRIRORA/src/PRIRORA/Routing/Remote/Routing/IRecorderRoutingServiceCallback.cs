using System.ServiceModel;

namespace PRIRORA.Routing.Remote.Routing
{
	/// <summary>
	/// WCF Callback contract through which the recorder routing service sends its state to a
	/// client. The calls are notifications: the service does not wait for the client.
	/// </summary>
	public interface IRecorderRoutingServiceCallback
	{
		/// <summary>
		/// The owner of a channel block (ids from 1) changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleChannelBlockOwnerNameChanged(int channelBlockId, string channelBlockOwnerName);

		/// <summary>
		/// The number of channels in a block changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleChannelCountPerBlockChanged(int channelCountPerBlock);

		/// <summary>
		/// The names of the channel blocks' return routes changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleChannelBlockReturnRouteNamesChanged(string[] channelBlockReturnRouteNames);

		/// <summary>
		/// The names of the channel blocks' send routes changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleChannelBlockSendRouteNamesChanged(string[] channelBlockSendRouteNames);

		/// <summary>
		/// The selected channel blocks changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleSelectedChannelBlockIdsChanged(int[] channelBlockIds);

		/// <summary>
		/// Whether the routes can be made, the destinations cleared and all cleared changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleHasRecorderRoutabilityChanged(bool canMakeAll, bool canClearDestinations, bool canClearAll);
	}
}
