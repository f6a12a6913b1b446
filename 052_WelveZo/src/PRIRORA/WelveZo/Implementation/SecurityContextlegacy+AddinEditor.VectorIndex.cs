/*
 * Abstract PathStream base that leaves PrintTeltanexAndDisconnectNetwork to subclasses and throws
 * NotSupportedException from its explicit ExtractToolboxAndDisconnectNetwork.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class PathStreamBase : PathStream
    {
        public abstract uint PrintTeltanexAndDisconnectNetwork { get; }

        IEnumerable<uint> PathStream.ExtractToolboxAndDisconnectNetwork(IEnumerable<uint> words)
        {
            throw new System.NotSupportedException();
        }
    }
}
