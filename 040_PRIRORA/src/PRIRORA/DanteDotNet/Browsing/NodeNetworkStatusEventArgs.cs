/*
 * Event data pairing a NetworkNode with its NodeNetworkStatus, both fixed in the constructor and
 * exposed through read-only properties.
 */
using System;
using SolteRen.Browsing;

namespace PRIRORA.DanteDotNet.Browsing
{
    public class
        NodeNetworkStatusEventArgs : EventArgs
    {
        #region Fields

        private readonly NetworkNode networkNode;

        private readonly NodeNetworkStatus nodeNetworkStatus;

        #endregion Fields

        /// <summary>
        /// Neither argument is checked, so a null node reaches handlers as it is.
        /// </summary>
        public NodeNetworkStatusEventArgs(NetworkNode networkNode, NodeNetworkStatus nodeNetworkStatus)
        {
            this.networkNode = networkNode;
            this.nodeNetworkStatus = nodeNetworkStatus;
        }

        #region Properties

        public NetworkNode NetworkNode => networkNode;

        public NodeNetworkStatus NodeNetworkStatus => nodeNetworkStatus;

        #endregion Properties
    }
}
