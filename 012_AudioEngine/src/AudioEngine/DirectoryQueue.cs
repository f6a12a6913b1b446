using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
	/// <summary>
	/// Input connection.
	/// </summary>
	internal sealed class DirectoryQueue : CoreOutput
	{
		/// <summary>
		/// Sends the route message to the engine whenever InputRoute changes.
		/// </summary>
		private readonly DspConnections outputCollection;
		/// <summary>
		/// The lock keeps the stored route and the message sent for it in step when several threads
		/// set or resend the route.
		/// </summary>
		private readonly object childWrapper = new object();
		private int previousLine = FixedRoutes.SILENCE;

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryQueue"/> class.
		/// </summary>
		/// <param name="outputCollection">Connections used to send messages to the engine.</param>
		/// <param name="childWrapper">Index of the connection</param>
		internal DirectoryQueue(DspConnections outputCollection, int childWrapper) : base(childWrapper)
		{
			this.outputCollection = outputCollection;
			Connect(childWrapper);
		}

		/// <summary>
		/// Gets the input route.
		/// </summary>
		/// <value>The input route.</value>
		/// <returns>An integer.</returns>
		public override int InputRoute
		{
			get { return previousLine; }
			// Setting the route always sends it, even when the value is unchanged; nothing is sent
			// while disconnected.
			protected set
			{
				lock (childWrapper)
				{
					previousLine = value;
					DisconnectBitmap(outputCollection);
				}
			}
		}

		/// <summary>
		/// Returns this connections input route to SILENCE.
		/// </summary>
		public override bool ResetInputRoute()
		{
			InputRoute = FixedRoutes.SILENCE;
			return true;
		}

		private void DisconnectBitmap(ISendsToConnections outputCollection)
		{
			// Without a connected slot there is no slot index to address, so nothing is sent and
			// the route is applied on the next configuration change.
			if (!IsConnected)
			{
				return;
			}
			// Command 102 carries the connected slot index followed by the route, each as an int.
			TxMessage message = TxMessage.Allocate(102, 128);
			message.AddInt(ConnectedSlotIndex);
			message.AddInt(previousLine);

			outputCollection.SendMessage(message, false);
		}

		/// <summary>
		/// Sends the current input route to the given message output.
		/// </summary>
		/// <param name="outputCollection">The message output system</param>
		public void OrderToolbar(ISendsToConnections outputCollection)
		{
			lock (childWrapper)
			{
				DisconnectBitmap(outputCollection);
			}
		}

		/// <summary>
		/// Handles the connection configuration changed.
		/// </summary>
		protected override void HandleConnectionConfigurationChanged()
		{
			base.HandleConnectionConfigurationChanged();
			lock (childWrapper)
			{
				// After a reconfiguration only a non-SILENCE route is re-sent, so a connection
				// routed to SILENCE sends nothing.
				if (IsConnected && previousLine != FixedRoutes.SILENCE)
				{
					DisconnectBitmap(outputCollection);
				}
			}
		}
	}
}
