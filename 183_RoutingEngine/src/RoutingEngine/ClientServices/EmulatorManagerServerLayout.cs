using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Represents a query session that uses the <see cref="ManualRoutingService"/> protocol
    /// and which operates on a physical projet file.
    /// </summary>
    public sealed class EmulatorManagerServerLayout : AddinTokenServerLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GuiQuerySession"/> that
        /// associates <see cref="QuerySession.Project"/>.
        /// </summary>
        internal EmulatorManagerServerLayout(PaneListServerLayout nextPropStore, AssemblyAttributeServerLayout syncObjectCache)
            : base(nextPropStore, syncObjectCache)
        {
        }

        /// <summary>
        /// GetSession a manual query session that encapsulates <see cref="estimatedQuery"/>.
        /// </summary>
        protected override NodeServerLayout DisconnectTreeNode(DeviceEventArgsServerLayout queryServerLayout, IoStyle ioStyle)
        {
            // No grouping or filters are applied, unlike the other manual session type.
            return new FormStreamServerLayout(FreeView(queryServerLayout, ioStyle));
        }
    }
}
