using System;

namespace PRIRORA.IpMidi.Daw
{
	/// <summary>
	/// DawControlProtocol interface implementation for HUI.
	/// </summary>
	public class HuiInterface : IDawControlInterface, IDisposable
	{
		private DawProtocolHandler					dawProtocolHandler;
		private DawControlProtocolConnectionManager	connectionManager;

		/// <summary>
		/// DawControlProtocol interface implementation for HUI.
		/// </summary>
		public HuiInterface ()
		{
			// The protocol handler is assigned first, because the heartbeat thread started by the
			// next line sends through Controller.DawProtocolHandler.
			DawProtocolHandler					= new HuiProtocolHandler ( this );
			DawControlProtocolConnectionManager	= new global::IpMidi.HuiHeartbeatTransport ( this );
		}	// public HuiInterface ()

		//============================================	
		/// <summary>
		/// The assigned <see cref="DawProtocolHandler"/>.
		/// </summary>
		public DawProtocolHandler		DawProtocolHandler
		{
			get { return this.dawProtocolHandler; }
			set { dawProtocolHandler = value; }
		}	// public DawProtocolHandler DawProtocolHandler
		//============================================

		//============================================
		/// <summary>
		/// The <see cref="DawControlProtocolConnectionManager"/> to be used by this interface.
		/// 
		/// This will be owned by this instance on setting.
		/// </summary>
		public DawControlProtocolConnectionManager	DawControlProtocolConnectionManager
		{
			get { return this.connectionManager; }
			set { connectionManager = value; }
		}	// public DawControlProtocolConnectionManager DawControlProtocolConnectionManager
		//============================================

		//============================================	
		/// <summary>
		/// Dispose the resources held by this instance.
		/// </summary>
		public void Dispose ()
		{
			this.Dispose ( true );
		}	// public void Dispose ()
		//============================================

		//============================================		
		/// <summary>
		/// Dispose the resources held by this instance.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose ( bool disposing )
		{
			if (disposing)
			{
				(this.DawControlProtocolConnectionManager as IDisposable)?.Dispose();
			}
		}	// protected virtual void Dispose ( bool disposing )
		//============================================	
	}	// class HuiInterface 
}	// namespace Prirora.IpMidi.Daw
