using System;
using System.Net;

namespace AudioEngine
{
    /// <summary>
    /// API functions that require special handling
    /// </summary>
    public class MenuTable
    {
        private ContextDictionary childHandler;

        /// <summary>
        /// I contain miscellaneous methods
        /// <param name="childHandler">The parent context that instantiates me</param>
        /// </summary>
        internal MenuTable(ContextDictionary childHandler)
        {
            this.childHandler = childHandler;
        }

        #region (un)parastatious control methods

        /// <summary>
        /// Sets the IP address of the device during runtime
        /// </summary>
        /// <param name="ipAddr">An IP address set by the user</param>
        public void RebuildNode(string ipAddr, bool sessionPosition)
        {
            // Null or unparsable input is ignored silently.
            if (ipAddr == null)
            {
                return;
            }

            IPAddress address;
            if (!IPAddress.TryParse(ipAddr, out address))
            {
                return;
            }

            Byte[] destIP = address.GetAddressBytes();

            // Send message to set IP address
            PathDesigner message = PathDesigner.ShowDockingPane(210, 8192);
            // The flag comes before the address bytes.
            message.SelectDevice(sessionPosition);

            // Exactly four bytes are sent. An IPv6 address parses but only its first four bytes
            // are sent.
            message.CloseSelection(destIP[0]);
            message.CloseSelection(destIP[1]);
            message.CloseSelection(destIP[2]);
            message.CloseSelection(destIP[3]);

            message.SearchPackage();

            childHandler.DisconnectBookmark(message, false);
        }

        /// <summary>
        /// Sends the IP address held by the parent context
        /// </summary>
        /// <param name="childHandler">Passed on with the IP address</param>
        public void DetachMenu(bool childHandler)
        {
            RebuildNode(this.childHandler.UnregisterProcess(), childHandler);
        }

        #endregion
    }
}
