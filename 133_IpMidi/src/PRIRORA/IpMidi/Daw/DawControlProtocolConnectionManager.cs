namespace PRIRORA.IpMidi.Daw
{
	/// <summary>
	///  Base class for and instance that handle the transport of a <see cref="DawControlProtocol"/>.
	/// </summary>
	public abstract class DawControlProtocolConnectionManager
	{
		/// <summary>
		/// Set by the owning IDawControlInterface; subclasses use it to reach the protocol handler
		/// for sending.
		/// </summary>
		private IDawControlInterface	controller;

		/// <summary>
		///  Base class for and instance that handle the transport of a <see cref="DawControlProtocol"/>.
		/// </summary>
		protected DawControlProtocolConnectionManager ( )
		{
		}	// protected DawControlProtocolConnectionManager ()

		//============================================
		/// <summary>
		/// A reference back to the <see cref="IDawControlInterface"/> instance.
		/// 
		/// This transport is owned by the instance of <see cref="IDawControlInterface"/>.
		/// </summary>
		public IDawControlInterface		Controller
		{
			get { return controller; }
			set { controller = value; }
		}	// public IDawControlInterface Controller
		//============================================

		//============================================	
		/// <summary>
		/// Should be called by the implementation when a 'active sense' (keep-alive) message is received without any error.
		///
		/// Default implementation has no effect.
		/// </summary>
		public virtual void ReceivedActiveSense ()
		{
		}
	}	// public abstract class DawControlProtocolConnectionManager 
}	// namespace Prirora.IpMidi.Daw
