using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Represents a query session that uses the <see cref="ManualRoutingService"/> protocol
    /// and which operates on a physical projet file.
    /// </summary>
    public sealed class PackageCollectionServerLayout : AddinTokenServerLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GuiQuerySession"/> that
        /// associates <see cref="QuerySession.Project"/>.
        /// </summary>
        internal PackageCollectionServerLayout(PaneListServerLayout nextPropStore, AssemblyAttributeServerLayout syncObjectCache)
            : base(nextPropStore, syncObjectCache)
        {
        }

        /// <summary>
        /// GetSession a manual query session that encapsulates <see cref="estimatedQuery"/>.
        /// </summary>
        protected override NodeServerLayout DisconnectTreeNode(DeviceEventArgsServerLayout queryServerLayout, IoStyle ioStyle)
        {
            PaneListServerLayout paneListServerLayout = Context;
            var synchronizer = new ConditionInvokerServerLayout(FreeView(queryServerLayout, ioStyle));
            synchronizer.GroupingMode = GroupingMode;
            // The layer filter comes from the context, matching the layer test used by CopyMethod.
            synchronizer.Filters.LayerFilter = paneListServerLayout.AllocatePage;
            synchronizer.Filters.TagFilters = TagFilters;
            return synchronizer;
        }
    }
}
