/*
 * Wires an MCU control interface to a protocol handler and a connection manager. The constructor
 * builds a HuiProtocolHandler and a HuiHeartbeatTransport, passes this instance to each, and
 * leaves both replaceable through their setters.
 */
using PRIRORA.IpMidi.Midi;

namespace PRIRORA.IpMidi.Daw {
	public class McuInterface : IDawControlInterface {
		private DawProtocolHandler dawProtocolHandler;
		public DawProtocolHandler DawProtocolHandler { get { return dawProtocolHandler; } set { dawProtocolHandler=value; } }

		private DawControlProtocolConnectionManager dawControlProtocolConnectionManager;
		public DawControlProtocolConnectionManager DawControlProtocolConnectionManager {
			get { return dawControlProtocolConnectionManager; }
			set { dawControlProtocolConnectionManager=value; }
		}

		public McuInterface() {
			DawProtocolHandler=new HuiProtocolHandler( this );
			DawControlProtocolConnectionManager=new global::IpMidi.HuiHeartbeatTransport( this );
		}
	}
}
