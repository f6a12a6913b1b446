/*
 * Turns abstract function ids into concrete ones for one group, based on the latest query result.
 * The constructor subscribes OnQueryResult to the pane factory's query-result event. Each result,
 * under a lock on PackageQueue.uriCache, replaces the located and max groups through
 * AddinDictionary.AttachFile and then calls GenerateReference. CloneMenu reads those two groups to
 * rewrite each requested id. Negative index markers in an id say whether the index and a name
 * prefix come from the max group.
 */
using System;
using AssignerGroups;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;

namespace GraphicsAssigner
{
    /// <summary>
    /// Represents an assigner group for peak meters.
    /// </summary>
    public class FormTree : DomainService
    {
        /// <summary>
        /// Index marker: take the index from the queried group.
        /// </summary>
        public const int cancelList = -1;
        /// <summary>
        /// Index marker: take the index from the queried group and prefix the name with its regularity.
        /// </summary>
        public const int syncObjectDisposed = -2;
        /// <summary>
        /// Index marker: prefix the name with the queried group's regularity.
        /// </summary>
        public const int queryLength = -3;
        /// <summary>
        /// Regular value marking an unresolved function.
        /// </summary>
        public const int cancelCount = -1;
        /// <summary>
        /// Regularity marking an unresolved function.
        /// </summary>
        public const AssignerRegularity reasonEnabled = (AssignerRegularity)0;
        /// <summary>
        /// Not found function.
        /// </summary>
        private static readonly NetworkFunctionId noFunction = new NetworkFunctionId("No Function", (AssignerRegularity)23, 0, 0, AssignerFunctionLocation.Primary);
        /// <summary>
        /// The current regularity located.
        /// </summary>
        private RegularAndRegularity locatedGroup;
        /// <summary>
        /// The current max regularity.
        /// </summary>
        private RegularAndRegularity maxGroup;

        public FormTree(FunctionGroupId groupId, PaneFactory paneFactory)
      : base(groupId)
        {
            paneFactory.OnQueryResultEvent += new BookmarkQueue(this.OnQueryResult);
        }

        private void OnQueryResult(DiskInfo result)
        {
            lock (PackageQueue.uriCache)
            {

                // Both fields are reset first, so if AttachFile throws before assigning them,
                // CloneMenu returns noFunction and does not use groups from an earlier result.
                this.locatedGroup = (RegularAndRegularity)null;
                this.maxGroup = (RegularAndRegularity)null;
                RegularAndRegularity source = new RegularAndRegularity(base.ClearPath.Regularity, base.ClearPath.Regular);
                AddinDictionary.AttachFile(result, source, out this.locatedGroup, out this.maxGroup);
                
                // GenerateReference runs only after both groups have been replaced, and while the
                // lock is still held.
                base.GenerateReference();
            }
        }

        protected override NetworkFunctionId CloneMenu(NetworkFunctionId functionId)
        {
            // Until a query result has set both groups, every request resolves to the fixed "No
            // Function" id.
            if (this.locatedGroup == (RegularAndRegularity)null || this.maxGroup == (RegularAndRegularity)null)
                return noFunction;
            // The name and target index start as the request's own values. The regularity and
            // regular start from the located group. The index marker can be overridden by the
            // switch below.
            string name = functionId.Name;
            int targetIndex = functionId.Index;
            AssignerRegularity assignerRegularity = this.locatedGroup.Regularity;
            int minRegular = this.locatedGroup.Regular;
            int index = functionId.Index;
            switch (functionId.Name)
            {
                // When ViewPane rejects the max group's regularity, a colour function for that
                // regularity is returned at once. Otherwise the name becomes RouteGain and the
                // request's own index marker applies.
                case "QueryGainFunction()":
                    if (!StubQueueAspectToken.ViewPane(this.maxGroup.Regularity))
                    {
                        FunctionId colourFunction = ImageStream.ShowDevice(ColourConstants.GetRegularityColour(this.maxGroup.Regularity));
                        return new NetworkFunctionId(colourFunction, AssignerFunctionLocation.Primary);
                    }
                    name = "RouteGain";
                    break;
                case "QueryRouteInFunction()":
                    if (!StubQueueAspectToken.ResolveGroup(this.maxGroup.Regularity))
                    {
                        name = "RouteIn";
                        break;
                    }
                    name = "FaderGrouping";
                    // Marker -1 takes the target index from the max group's regular but adds no
                    // name prefix.
                    index = -1;
                    break;
                case "QueryPanLeftRightFunction()":
                    if (!StubQueueAspectToken.DisposeStore(this.maxGroup.Regularity))
                        return noFunction;
                    name = "PanLeftRight";
                    index = -2;
                    break;
                case "QueryPanWidthFunction()":
                    if (!StubQueueAspectToken.DisposeStore(this.maxGroup.Regularity))
                        return noFunction;
                    name = "PanWidth";
                    index = -2;
                    break;
                case "Colour.PanPage.QueryPanLeftRightFunction()":
                case "Colour.GainPage.QueryPanLeftRightFunction()":
                case "Colour.PanPage.QueryPanWidthFunction()":
                case "Colour.GainPage.QueryPanWidthFunction()":
                    if (!StubQueueAspectToken.DisposeStore(this.maxGroup.Regularity))
                        return noFunction;
                    // The colour page cases fix regularity 3, regular 0 and index 0. The marker is
                    // still the request's own index.
                    minRegular = 0;
                    assignerRegularity = (AssignerRegularity)3;
                    targetIndex = 0;
                    break;
            }
            // A request with explicit regularity and regular and a non-marker index is returned
            // unchanged, and any renaming above is dropped. For example, "QueryRouteInFunction()"
            // with Regular 5 and Index 2 keeps its name.
            if (functionId.Regularity != reasonEnabled && functionId.Regular != -1 && (index != -1 && index != -2) && index != -3)
                return functionId;
            if (index == -1 || index == -2)
                targetIndex = this.maxGroup.Regular;
            // With marker -2, if the max group has regularity R and regular 4, PanLeftRight
            // becomes "RPanLeftRight" with target index 4, using the enum's name as the prefix.
            if (index == -2 || index == -3)
                name = this.maxGroup.Regularity + name;
            return new NetworkFunctionId(name, assignerRegularity, minRegular, targetIndex, functionId.Location);
        }
    }
}
