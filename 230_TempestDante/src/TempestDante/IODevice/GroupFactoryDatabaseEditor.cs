/*
 * Configures a ConMon client when it is handed over through the DisconnectToolbox interface
 * method. Each call requests received monitoring messages for received-flow channels. When the
 * environment's heavyweight-controller switch is on, it also makes a global received-flow
 * subscription. The two private helpers only build and send those requests.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice;
using ChannelType = SolteRen.ConMon.ChannelType;
using ChannelDirection = SolteRen.ConMon.ChannelDirection;
using MonitoringMessageRequest = SolteRen.ConMon.MonitoringMessageRequest;
using GlobalSubscriptionRequest = SolteRen.ConMon.GlobalSubscriptionRequest;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Manages subscriptions with the ConMon server.
	/// </summary>
	internal sealed class GroupFactoryDatabaseEditor : ControlSetDatabaseEditor
	{
		private static void ConfigureMonitoringMessages(Client conMonClient)
		{
			PriroraAssert.Assert(conMonClient != null);

			conMonClient.MessagingConfiguration.RequestReceiveMonitoringMessages(
				new MonitoringMessageRequest(
					ChannelType.ReceivedFlow,
					ChannelDirection.Received,
					true));
		}

		private static void SubscribeToAllRoutingChanges(Client conMonClient)
		{
			PriroraAssert.Assert(conMonClient != null);

			conMonClient.GlobalSubscriber.GlobalSubscribe(new GlobalSubscriptionRequest(ChannelType.ReceivedFlow));
		}

		/// <summary>
		/// Accessor for the heavyweight switch setting.
		/// </summary>
		/// <remarks>
		/// If <c>true</c> then the application subscribes to all routing changes.
		/// </remarks>
		public bool SaveTreeNode => EnvironmentConfigurationSpecifier.Instance.HeavyweightController;
		
		void ControlSetDatabaseEditor.DisconnectToolbox(Client conMonClient)
		{
			ConfigureMonitoringMessages(conMonClient);

			// The switch is read when this runs, so a later change to it only takes effect on the
			// next call. Monitoring is requested first, whatever the switch says.
			if (SaveTreeNode)
			{
				SubscribeToAllRoutingChanges(conMonClient);
			}
		}
	}
}
