using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Abstract base whose two properties always throw, so any node deriving from it cannot hand
    /// out a container or a local host.
    /// </summary>
    internal abstract class DatabaseLayoutAspectToken : QueueQueueAspectToken
    {
        protected DatabaseLayoutAspectToken()
        {
        }

        /// <summary>
        /// Not supported by this node.
        /// </summary>
        public Utils.ClientTypeAspectToken UncheckAction
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Not supported by this node.
        /// </summary>
        public PRIRORA.SolraLor.Domains.Host LocalHost
        {
            get { throw new NotSupportedException(); }
        }
    }
}
