/*
 * Rewrites function ids requested through a menu stream so that they address the channel and
 * assign paths currently derived from a source tree. OnPathsChanged recomputes both paths when the
 * source raises handlerPosition, then calls DisconnectImage. FormatDomain maps each incoming id
 * against those paths and returns a no-function id while either path is unset.
 */
using AssignerGroups;
using PRIRORA.Assigner;
using PRIRORA.CmdInterp;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunction;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace GraphicsAssigner
{
    public class StoreOptionsRegistryTree : MenuStream
    {
        /// <summary>
        /// An id is marked for rewriting by a NoFunction regularity, a regular of -1, or one of
        /// these index codes. Index code -1 takes the channel's regular as the index, -2 also
        /// prefixes the name with the channel's regularity, and -3 only adds the prefix.
        /// </summary>
        public const int categoryEnabled = -1;
        public const int lineList = -2;
        public const int namesLength = -3;
        public const int userDataInitialized = -1;
        public const AssignerRegularity variableCollection = AssignerRegularity.NoFunction;
        private RegularAndRegularity assignPath;
        private RegularAndRegularity channelPath;

        public StoreOptionsRegistryTree(FunctionGroupId groupId, ReferenceDesignerRegistryTree source)
            : base(groupId)
        {
            source.handlerPosition += OnPathsChanged;
        }

        private static readonly NetworkFunctionId NoFunctionId = new NetworkFunctionId("No Function", AssignerRegularity.Local, 0, 0,
            AssignerFunctionLocation.AssignerControl);

        private void OnPathsChanged(MemoryDictionaryRegistryTree paths)
        {
            lock (MenuService.categoryEnabled)
            {
                assignPath = null;
                channelPath = null;

                // TestStream fills both paths from the new paths for this group's device.
                var device = new RegularAndRegularity(CloneDevice.Regularity, CloneDevice.Regular);
                FunctionSerializerRegistryTree.TestStream(paths, device, out assignPath, out channelPath);
                DisconnectImage();
            }
        }

        protected override NetworkFunctionId FormatDomain(NetworkFunctionId functionId)
        {
            if (assignPath == null || channelPath == null)
            {
                return NoFunctionId;
            }

            var name = ((FunctionId) functionId).Name;
            var index = ((FunctionId) functionId).Index;

            var regularity = assignPath.Regularity;
            var regular = assignPath.Regular;
            var indexCode = ((FunctionId) functionId).Index;

            // Names matched here either rename the id or return an early id. The Colour page cases
            // move the id to Port regularity, regular 0 and index 0.
            switch (((FunctionId) functionId).Name)
            {
                case "QueryGainFunction()":
                    // When FreeCondition fails, a colour function for the channel's regularity
                    // replaces the gain query.
                    if (!ImageEditorStubLoader.FreeCondition(channelPath.Regularity))
                    {
                        var colourFunction = PluginInvokerRegistryTree.DisconnectDialog(
                            ColourConstants.GetRegularityColour(channelPath.Regularity));

                        return new NetworkFunctionId(colourFunction, AssignerFunctionLocation.AssignerControl);
                    }

                    name = "RouteGain";
                    break;
                case "QueryRouteInFunction()":
                    if (ImageEditorStubLoader.CopyDockingPane(channelPath.Regularity))
                    {
                        name = "FaderGrouping";
                        indexCode = -1;
                        break;
                    }

                    name = "RouteIn";
                    break;

                case "QueryPanLeftRightFunction()":
                    if (!ImageEditorStubLoader.SearchBookmark(channelPath.Regularity))
                    {
                        return NoFunctionId;
                    }

                    name = "PanLeftRight";
                    indexCode = -2;
                    break;

                case "QueryPanWidthFunction()":
                    if (!ImageEditorStubLoader.SearchBookmark(channelPath.Regularity))
                    {
                        return NoFunctionId;
                    }

                    name = "PanWidth";
                    indexCode = -2;
                    break;

                case "Colour.PanPage.QueryPanLeftRightFunction()":
                case "Colour.GainPage.QueryPanLeftRightFunction()":
                case "Colour.PanPage.QueryPanWidthFunction()":
                case "Colour.GainPage.QueryPanWidthFunction()":
                    if (!ImageEditorStubLoader.SearchBookmark(channelPath.Regularity))
                    {
                        return NoFunctionId;
                    }

                    regular = 0;
                    regularity = AssignerRegularity.Port;
                    index = 0;
                    break;
                default:
                    break;
            }

            // An id with a real regularity, a regular other than -1 and a non-placeholder index
            // code is returned exactly as received. The choices made in the switch therefore apply
            // only to ids that reach the rewrite below.
            if (functionId.Regularity != AssignerRegularity.NoFunction && functionId.Regular != categoryEnabled && indexCode != categoryEnabled && indexCode != lineList &&
                indexCode != namesLength)
            {
                return functionId;
            }

            if (indexCode == categoryEnabled || indexCode == lineList)
            {
                index = channelPath.Regular;
            }

            if (indexCode == lineList || indexCode == namesLength)
            {
                name = channelPath.Regularity + name;
            }

            // Example: QueryPanWidthFunction() with SearchBookmark true sets index code -2. A
            // channel path with regular 5 then yields index 5 and the name PanWidth prefixed with
            // the channel's regularity, under the assign path's regularity and regular.
            return new NetworkFunctionId(name, regularity, regular, index, functionId.Location);
        }
    }
}
