/*
 * Declares four MEF-exported subclasses of RoutingContextProvider that differ only in the name
 * passed to the base constructor: PathRouting, MatrixRouting, EffectRouting and CueActionRouting.
 * Each carries [Export(typeof(RoutingContextProvider))], so a MEF container that imports that type
 * can find all four without this class being referenced. Nothing here creates them directly, and
 * the outer static class only groups them.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleRouting.RemoteClientSupport;

namespace LiveAudioServer
{
    static class RoutingContextProviders
    {
        [Export(typeof(RoutingContextProvider))]
        internal sealed class PathRoutingContextProvider : RoutingContextProvider
        {
            public PathRoutingContextProvider() 
                : base("PathRouting")
            {
            }
        }
        [Export(typeof(RoutingContextProvider))]
        internal sealed class MatrixRoutingContextProvider : RoutingContextProvider
        {
            public MatrixRoutingContextProvider()
                : base("MatrixRouting")
            {
            }
        }
        [Export(typeof(RoutingContextProvider))]
        internal sealed class EffectRoutingContextProvider : RoutingContextProvider
        {
            public EffectRoutingContextProvider()
                : base("EffectRouting")
            {
            }
        }
        [Export(typeof(RoutingContextProvider))]
        internal sealed class CueActionRoutingContextProvider : RoutingContextProvider
        {
            public CueActionRoutingContextProvider()
                : base("CueActionRouting")
            {
            }
        }
    }
}
