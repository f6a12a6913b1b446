/*
 * Rewrites the function ids requested by controls so they follow the latest toolbar query result.
 * Each query result raised by the toolbar set is turned into a query mode and a result regularity,
 * and the two are stored in fields while the shared ToolbarStack name lock is held. SortContext
 * reads those fields to rename, re-index or re-scope an incoming id, or to fall back to a fixed
 * "No Function" id. Until the first result arrives, every id maps to that fallback.
 */
using AssignerGroups;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace GraphicsAssigner
{
    public class ConnectionManager : ComponentSet
    {
        #region Constants

        /// <summary>
        /// Gets the input function index for drive.
        /// </summary>
        /// <value>The input function index for drive.</value>
        public const int InputFunctionIndexForDrive = -1;
        /// <summary>
        /// Gets the function index for drive.
        /// </summary>
        /// <value>The function index for drive.</value>
        public const int FunctionIndexForDrive = -2;
        /// <summary>
        /// Gets the map index for drive.
        /// </summary>
        /// <value>The map index for drive.</value>
        public const int MapIndexForDrive = -3;

        /// <summary>
        /// Length of the key index.
        /// </summary>
        public const int KeyIndexLength = -1;

        /// <summary>
        /// The Key regularity.
        /// </summary>
        public const AssignerRegularity KeyRegularity = AssignerRegularity.KeyFunction;

        /// <summary>
        /// Fallback returned while no query result is held, and when a pan query does not apply to
        /// the result's regularity.
        /// </summary>
        private static readonly NetworkFunctionId DefaultControlId = new NetworkFunctionId("No Function",
                                                                                           AssignerRegularity.NoFunction, 0, 0,
                                                                                           AssignerFunctionLocation.
                                                                                               KeysPanel);

        #endregion

        /// <summary>
        /// Both fields are null until the first query result is rebuilt, and SortContext treats
        /// either being null as having no result.
        /// </summary>
        private RegularAndRegularity _queryMode;
        private RegularAndRegularity _queryResultRegularity;

        #region Constructors

        public ConnectionManager(FunctionGroupId controlGroupId, ToolbarSet toolbarSet)
            : base(controlGroupId)
        {
            // Every later query result triggers a rebuild; results raised before construction are
            // not seen.
            toolbarSet.OnQueryResultEvent += RebuildServer;
        }
        #endregion

        private void RebuildServer(IconSerializer queryResults)
        {
            // The lock is shared with other code through ToolbarStack, so the rebuild does not
            // interleave with other holders of that handle.
            lock (ToolbarStack.nameHandle)
            {
                _queryMode = null;
                _queryResultRegularity = null;
                RegularAndRegularity queryMode;
                queryMode = new RegularAndRegularity(ChangeDrive.Regularity, ChangeDrive.Regular);
                PartitionContext.RebuildNode(queryResults, queryMode, out _queryMode, out _queryResultRegularity);
                HideXmlFile();
            }
        }

        /// <summary>
        /// The switch handles the named query functions, and the location marker then decides the
        /// rest. An id is returned unchanged unless it has key regularity, a regular of -1, or a
        /// location of -1, -2 or -3. Marked ids take the result's regular as index for -1 and -2,
        /// and get the result's regularity name prefixed for -2 and -3.
        /// </summary>
        protected override NetworkFunctionId SortContext(NetworkFunctionId functionIntent)
        {
            if (_queryMode == null || _queryResultRegularity == null)
            {
                return DefaultControlId;
            }

            var overriddenName = functionIntent.Name;
            var overriddenIndex = functionIntent.Index;
            var overriddenRegularity = _queryMode.Regularity;
            var overriddenRegularityRegular = _queryMode.Regular;
            // Starts from the intent's index, which doubles as the location marker tested below;
            // it is never passed on as the final location.
            var overriddenLocation = functionIntent.Index;

            var fieldType = _queryResultRegularity.Regularity;
            var fieldTypeRegular = _queryResultRegularity.Regular;

            switch (functionIntent.Name)
            {
                case "QueryGainFunction()":
                    {
                        // When the check passes, the id is only renamed and continues to the
                        // general handling; otherwise a colour function id for the result's
                        // regularity is returned at once.
                        if (DirectoryProviderPaneSite.FormatStore(_queryResultRegularity.Regularity))
                        {
                            overriddenName = "RouteGain";
                            break;
                        }

                        var colourFunctionId =
                            DeviceDictionary.DisableNode(
                                ColourConstants.GetRegularityColour(_queryResultRegularity.Regularity));
                        return new NetworkFunctionId(colourFunctionId, AssignerFunctionLocation.KeysPanel);
                    }
                case "QueryRouteInFunction()":
                    {
                        if (DirectoryProviderPaneSite.ResolveOptions(_queryResultRegularity.Regularity))
                        {
                            overriddenName = "FaderGrouping";
                            // Input marker: the index later becomes the result's regular, but the
                            // name is not prefixed.
                            overriddenLocation = InputFunctionIndexForDrive;
                        }
                        else
                        {
                            overriddenName = "RouteIn";
                        }
                        break;
                    }
                case "QueryPanLeftRightFunction()":
                    {
                        if (DirectoryProviderPaneSite.AddActivator(_queryResultRegularity.Regularity))
                        {
                            overriddenName = "PanLeftRight";
                            overriddenLocation = FunctionIndexForDrive;
                        }
                        else
                        {
                            return DefaultControlId;
                        }
                        break;
                    }
                case "QueryPanWidthFunction()":
                    {
                        if (DirectoryProviderPaneSite.AddActivator(_queryResultRegularity.Regularity))
                        {
                            overriddenName = "PanWidth";
                            overriddenLocation = FunctionIndexForDrive;
                        }
                        else
                        {
                            return DefaultControlId;
                        }
                        break;
                    }
                // These keep their name but are re-scoped to a global function with regular and
                // index 0; the overrides only reach the result if the checks below do not return
                // the intent unchanged.
                case "Colour.PanPage.QueryPanLeftRightFunction()":
                case "Colour.GainPage.QueryPanLeftRightFunction()":
                case "Colour.PanPage.QueryPanWidthFunction()":
                case "Colour.GainPage.QueryPanWidthFunction()":
                    {
                        if (DirectoryProviderPaneSite.AddActivator(_queryResultRegularity.Regularity))
                        {
                            overriddenRegularityRegular = 0;
                            overriddenRegularity = AssignerRegularity.GlobalFunction;
                            overriddenIndex = 0;
                        }
                        else
                        {
                            return DefaultControlId;
                        }
                        break;
                    }
            }

            if (functionIntent.Regularity != KeyRegularity && functionIntent.Regular != KeyIndexLength
                && overriddenLocation != InputFunctionIndexForDrive
                && overriddenLocation != FunctionIndexForDrive
                && overriddenLocation != MapIndexForDrive)
            {
                return functionIntent;
            }

            if (overriddenLocation == InputFunctionIndexForDrive || overriddenLocation == FunctionIndexForDrive)
            {
                overriddenIndex = fieldTypeRegular;
            }

            if (overriddenLocation == FunctionIndexForDrive || overriddenLocation == MapIndexForDrive)
            {
                // Example: a PanLeftRight query with a result regularity named X yields the name
                // "XPanLeftRight", since an enum concatenated to a string contributes its name.
                overriddenName = fieldType + overriddenName;
            }

            // The intent's own Location is kept; the marker only steers the rewrite.
            return new NetworkFunctionId(overriddenName, overriddenRegularity, overriddenRegularityRegular,
                                         overriddenIndex, functionIntent.Location);
        }
    }
}
