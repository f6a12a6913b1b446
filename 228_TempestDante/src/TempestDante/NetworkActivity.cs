using System;

using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante
{
    /// <summary>
    ///   A browsed node paired with the action to carry out for it on each interested
    ///   <see cref="TempestDanteEnvironment" />.
    /// </summary>
    internal sealed class NetworkActivity
    {
        private readonly NodeSpecification _node;
        /// <summary>
        /// Receives the environment and the node; set by whichever browser event created the
        /// activity.
        /// </summary>
        private readonly Action<TempestDanteEnvironment, NodeSpecification> _handler;

        public NetworkActivity( NodeSpecification node, Action<TempestDanteEnvironment, NodeSpecification> handler )
        {
            _node = node;
            _handler = handler;
        }

        public NodeSpecification Node
        {
            get { return _node; }
        }

        public Action<TempestDanteEnvironment, NodeSpecification> Handler
        {
            get { return _handler; }
        }

        /// <summary>
        /// Called once for each environment that accepts the node, on the processing thread.
        /// </summary>
        public void Process( TempestDanteEnvironment environment )
        {
            Handler( environment, Node );
        }
    }
}
