/*
 * Two slot-bound routing adapters. ProcessDesigner stores an input route that starts at silence
 * and sends it, with its connected slot index, when the route is set, when ReduceBuilder asks for
 * it, or when the connection configuration changes while a non-silent route is held.
 * ToolboxAttribute maps its connected slot index to an output slot counted from the MADI start
 * slot.
 */
namespace AudioEngine
{
	/// <summary>
	/// Handle routing
	/// </summary>
	internal sealed class ProcessDesigner : PRIRORA.DspIO.CoreOutput
	{
		#region Declarations
		private readonly PRIRORA.AudioEngineLib.DspConnections connections;
		private readonly object syncRoot = new object();
		private int route = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
		#endregion 
		#region Constructor
		internal ProcessDesigner(PRIRORA.AudioEngineLib.DspConnections connections, int slotIndex)
			: base(slotIndex)
		{
			this.connections = connections;
			this.Connect(slotIndex);
		}
		#endregion
		#region Properties

		//Set the Route
		public override int InputRoute
		{
			get
			{
				return this.route;
			}

			protected set
			{
				// Storing and sending under one lock keeps the sent value matching the stored
				// route when another thread calls ReduceBuilder.
				lock (this.syncRoot)
				{
					this.route = value;
					this.SendRoute(this.connections);
				}
			}

		}

		#endregion

		public override bool ResetInputRoute()
		{
			this.InputRoute = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
			return true;
		}

		private void SendRoute(PRIRORA.AudioEngineLib.ISendsToConnections target)
		{
			// While unconnected the route is only stored; HandleConnectionConfigurationChanged
			// sends it later if it is not silence.
			if (!this.IsConnected)
			{
				return;
			}

			PRIRORA.AudioEngineLib.TxMessage msg = PRIRORA.AudioEngineLib.TxMessage.Allocate(102, 128);
			// The slot index is written before the route.
			msg.AddInt(this.ConnectedSlotIndex);
			msg.AddInt(this.route);
			target.SendMessage(msg, false);
		}

		//Send the routing
		public void ReduceBuilder(PRIRORA.AudioEngineLib.ISendsToConnections target)
		{
			lock (this.syncRoot)
			{
				this.SendRoute(target);
			}
		}

        protected override void HandleConnectionConfigurationChanged()
        {
            base.HandleConnectionConfigurationChanged();
            lock (this.syncRoot)
            {
                // A silent route is not resent after a configuration change.
                if (this.IsConnected && this.route != PRIRORA.AudioEngineLib.FixedRoutes.SILENCE)
                {
                    this.SendRoute(this.connections);
                }
            }
        }

	}

    /// <summary>
	/// Handle routing
	/// </summary>
	internal sealed class ToolboxAttribute : PRIRORA.DspIO.CoreInput
	{

		#region Constructor
		internal ToolboxAttribute(int slotIndex) : base(slotIndex)
		{
		}
		#endregion
		#region Properties

		public override int OutputSlot
		{
			get
			{
				if (!this.IsConnected)
				{
					return this.DefaultOutputSlot;
				}

				// For example, a connected slot index of 3 gives MADI_START_SLOT plus 3.
				return PRIRORA.AudioEngineLib.FixedRoutes.MADI_START_SLOT + this.ConnectedSlotIndex;
			}
		}

		public override int DefaultOutputSlot
		{
			get
			{
                return PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
			}
		}

		#endregion
	}
}
