/*
 * Routes one DSP output: setting InputRoute stores the new route and, while connected, sends
 * message 102 with the connected slot index and the route. A lock keeps the stored value and its
 * message in step across threads, and configuration changes resend routes other than silence.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
	internal sealed class TreeNodeEditor : CoreOutput
	{
		private readonly PRIRORA.AudioEngineLib.DspConnections connections;

		private readonly object syncRoot = new object();

		private int inputRoute = FixedRoutes.SILENCE;

		internal TreeNodeEditor(PRIRORA.AudioEngineLib.DspConnections connections, int index) : base(index)
		{
			this.connections = connections;
			// The output starts connected to its own index with a silence route.
			base.Connect(index);
		}

		public override int InputRoute
		{
			get
			{
				return inputRoute;
			}
			protected set
			{
				lock (syncRoot)
				{
					inputRoute = value;
					SendInputRoute(connections);
				}
			}
		}

		public override bool ResetInputRoute()
		{
			InputRoute = FixedRoutes.SILENCE;
			return true;
		}

		private void SendInputRoute(ISendsToConnections target)
		{
			if (base.IsConnected)
			{
				TxMessage txMessage = TxMessage.Allocate(102, 128);
				txMessage.AddInt(base.ConnectedSlotIndex);
				txMessage.AddInt(inputRoute);
				target.SendMessage(txMessage, expectResponse: false);
			}
		}

		public void DisconnectStub(ISendsToConnections target)
		{
			lock (syncRoot)
			{
				SendInputRoute(target);
			}
		}

		protected override void HandleConnectionConfigurationChanged()
		{
			base.HandleConnectionConfigurationChanged();
			lock (syncRoot)
			{
				// Silence routes are not resent after a configuration change.
				if (base.IsConnected && inputRoute != FixedRoutes.SILENCE)
				{
					SendInputRoute(connections);
				}
			}
		}
	}
}
