namespace AudioEngine
{
	internal sealed class DspCoreOutput : PRIRORA.DspIO.CoreOutput
	{
		#region Members

		private readonly PRIRORA.AudioEngineLib.DspConnections connections;
		private readonly object routeLock = new object();
		private int inputRoute = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new CoreOutput.
		/// </summary>
		/// <param name = "connections">DspConnections object.</param>
		/// <param name = "index">Index passed to the base output and connected to.</param>
		internal DspCoreOutput(PRIRORA.AudioEngineLib.DspConnections connections, int index) : base(index)
		{
			this.connections = connections;
			Connect(index);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Setting the route stores it and sends it in one locked step, so a concurrent resend
		/// never sends a stale route.
		/// </summary>
		public override int InputRoute
		{
			get => inputRoute;
			protected set
			{
				lock (routeLock)
				{
					inputRoute = value;
					SendInputRoute(connections);
				}
			}
		}

		/// <summary>
		/// Always reports success; the silence route is sent only if the output is connected.
		/// </summary>
		public override bool ResetInputRoute()
		{
			InputRoute = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
			return true;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Callers must hold routeLock. Nothing is sent while disconnected; the stored route is
		/// kept and resent when the connection configuration changes.
		/// </summary>
		private void SendInputRoute(PRIRORA.AudioEngineLib.ISendsToConnections target)
		{
			if (!IsConnected)
			{
				return;
			}

			PRIRORA.AudioEngineLib.TxMessage message = PRIRORA.AudioEngineLib.TxMessage.Allocate(102, 128);
			message.AddInt(ConnectedSlotIndex);
			message.AddInt(inputRoute);
			target.SendMessage(message, false);
		}

		/// <summary>
		/// Sends the current routing to the given target.
		/// </summary>
		/// <param name = "target">Target the routing is sent to.</param>
		public void ResendInputRoute(PRIRORA.AudioEngineLib.ISendsToConnections target)
		{
			lock (routeLock)
			{
				SendInputRoute(target);
			}
		}

		/// <summary>
		/// After a reconfiguration the stored non-silence route is sent again, since the processor
		/// side may have lost it.
		/// </summary>
		protected override void HandleConnectionConfigurationChanged()
		{
			base.HandleConnectionConfigurationChanged();

			lock (routeLock)
			{
				if (IsConnected)
				{
					// only a route other than silence needs to be sent again
					if (inputRoute != PRIRORA.AudioEngineLib.FixedRoutes.SILENCE)
					{
						SendInputRoute(connections);
					}
				}
			}
		}

		#endregion
	}
}
