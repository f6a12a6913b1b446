/*
 * Builds a HUI control interface from a HuiProtocolHandler and a HuiConnectionManager, each given
 * this instance as its owner, and on disposal releases the connection manager.
 */
using System;

namespace PRIRORA.DawControl
{
    public class HuiInterface : IDawControlInterface, IDisposable
    {
        private DawProtocolHandler dawProtocolHandler;
        private DawControlProtocolConnectionManager dawControlProtocolConnectionManager;

        /// <summary>
        /// isMaster goes only to the protocol handler, and useHandshaking only sets whether the
        /// connection manager processes handshake messages.
        /// </summary>
        public HuiInterface(bool isMaster, bool useHandshaking)
        {
            this.DawProtocolHandler = new HuiProtocolHandler(this, isMaster);
            this.DawControlProtocolConnectionManager = new global::DawControl.HuiConnectionManager(this)
            {
                ShouldProcessHandshakeMessages = useHandshaking
            };
        }

        public DawProtocolHandler DawProtocolHandler
        {
            get { return dawProtocolHandler; }
            set { dawProtocolHandler = value; }
        }

        public DawControlProtocolConnectionManager DawControlProtocolConnectionManager
        {
            get { return dawControlProtocolConnectionManager; }
            set { dawControlProtocolConnectionManager = value; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true only when called from Dispose(), and the as-cast with ?. skips the
        /// call when the manager is null or not IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                (this.DawControlProtocolConnectionManager as IDisposable)?.Dispose();
            }
        }
    }
}
