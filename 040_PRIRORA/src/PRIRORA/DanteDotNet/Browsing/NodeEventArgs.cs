/*
 * Event data carrying a single NetworkNode, stored read-only by the constructor and returned
 * unchanged by Node.
 */
using System;
using SolteRen.Browsing;

namespace PRIRORA.DanteDotNet.Browsing
{
    public class NodeEventArgs : EventArgs
    {
        #region Fields

        private readonly NetworkNode node;

        #endregion Fields

        public NodeEventArgs(NetworkNode node)
        {
            this.node = node;
        }

        #region Properties

        public NetworkNode Node => node;

        #endregion Properties
    }
}
