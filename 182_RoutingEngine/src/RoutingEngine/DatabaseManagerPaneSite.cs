/*
 * Builds a node that registers each stream it is given and marks it active. Its two overrides
 * share one pattern: reject a stream whose NodeID is not this node's host ID, call one operation
 * on the stream, and turn that call's boolean result into a result code.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine
{
    public class DatabaseManagerPaneSite : XmlFileTablePaneSite
    {
        public DatabaseManagerPaneSite(Host childHandler, params Stream[] sessionPosition) : base(childHandler)
        {
            foreach (Stream t in sessionPosition)
            {
                base.ExtractToolbar(t);
                t.Active = true;
            }
        }

        internal sealed override SymbolFactoryPaneSite CloseConfig(Stream childHandler)
        {
            // A mismatch here yields WrongArgument, whereas base registration reports
            // InvalidAddress for the same check.
            if (childHandler.NodeID != ChangeMethod)
            {
                return SymbolFactoryPaneSite.WrongArgument;
            }

            // A false return from the stream's own toggle is reported as InvalidAddress, not as a
            // separate failure code.
            if (!childHandler.ToggleMenu())
            {
                return SymbolFactoryPaneSite.InvalidAddress;
            }

            return SymbolFactoryPaneSite.Success;
        }

        internal sealed override SymbolFactoryPaneSite DisableNode(Stream childHandler)
        {
            if (childHandler.NodeID != ChangeMethod)
            {
                return SymbolFactoryPaneSite.WrongArgument;
            }

            // Same checks and codes as CloseConfig; only the stream operation invoked differs.
            if (!childHandler.ViewDisk())
            {
                return SymbolFactoryPaneSite.InvalidAddress;
            }

            return SymbolFactoryPaneSite.Success;
        }
    }
}
