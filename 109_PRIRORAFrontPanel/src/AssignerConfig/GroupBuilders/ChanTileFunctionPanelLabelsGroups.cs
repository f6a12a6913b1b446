/*
 * Builds the per-bay function groups that label channel tiles, plus one console-wide blank group.
 * Each bay's group holds twelve per-strip sub-groups, and each sub-group has four front-panel
 * adaptor functions. The blank group has twelve empty sub-groups. BuildFunctionGroups runs the
 * per-bay pass before the blank pass, and no control groups are built.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Function groups that support per-channel tile labels.
    /// </summary>
    internal class ChanTileFunctionPanelLabelsGroups : GroupBuilder
    {
        /// <summary>
        /// Shared name for the per-bay groups and the blank group, so only regularity and indices
        /// tell their ids apart; the per-strip sub-groups use a name that extends it with ".Strip".
        /// </summary>
        public const string BayLabelFunctionGroupName = "ChanTileFunctionPanelLabelFunctions";
        /// <summary>
        /// The console-wide regularity with zero indices keeps the blank group's id apart from every
        /// per-bay id built from the bay specifiers.
        /// </summary>
        public static readonly FunctionGroupId BlankBayLabelFunctionGroupId = new FunctionGroupId(BayLabelFunctionGroupName, AssignerRegularity.PerConsole, 0, 0);

        protected override void BuildControlGroups()
        {
        }

        protected override void BuildFunctionGroups()
        {
            BuildFunctionPanelLabelFunctionGroups();
            BuildBlankFunctionPanelLabelFunctionGroups();
        }

        private void BuildFunctionPanelLabelFunctionGroups()
        {
            const int backFaceChanCount = 12;
            const AssignerRegularity range = AssignerRegularity.PerBay;
            foreach ( FunctionGroupSpecifier functionGroupSpecifier in GetFunctionGroupSpecifiers(range, null, null))
            {
                // Regular is used as a 1-based bay number and decides which block of twelve strips
                // this bay owns.
                int index = functionGroupSpecifier.Regular;
                FunctionGroupId parentId = functionGroupSpecifier.ToFunctionGroupId(BayLabelFunctionGroupName);
                FunctionGroup bayLabelFunctionGroup = new FunctionGroup(parentId);
                // Bay 1 gets strips 1 to 12, bay 2 gets 13 to 24 and bay 3 gets 25 to 36, because
                // the loop stops before start plus twelve.
                int startRegular = ((index - 1)*backFaceChanCount) + 1;
                for (int i = startRegular; i < startRegular + backFaceChanCount; ++i)
                {
                    // Each strip's sub-group is keyed by the console-wide strip number i, so
                    // strips in different bays get different ids.
                    FunctionGroup bayLabelFunction = new FunctionGroup("ChanTileFunctionPanelLabelFunctions.Strip", AssignerRegularity.PerStrip, i, 0);
                    bayLabelFunctionGroup.AddFunctionGroup(bayLabelFunction);
                    string frontId = "ChanTileStripFP.FPAdaptor.Encoder";
                    // The four functions go in a fixed order: encoder, title, encoder label,
                    // top-left label.
                    GroupBuilderNetworkLocationHelpers.AddFunction(bayLabelFunction, frontId);
                    frontId = "ChanTileStripFP.FPAdaptor.Title";
                    GroupBuilderNetworkLocationHelpers.AddFunction(bayLabelFunction, frontId);
                    frontId = "ChanTileStripFP.FPAdaptor.EncoderLabel";
                    GroupBuilderNetworkLocationHelpers.AddFunction(bayLabelFunction, frontId);
                    frontId = "ChanTileStripFP.FPAdaptor.TopLeftLabel";
                    GroupBuilderNetworkLocationHelpers.AddFunction(bayLabelFunction, frontId);
                }
            }
        }

        private void BuildBlankFunctionPanelLabelFunctionGroups()
        {
            const int backFaceChanCount = 12;
            FunctionGroup bayLabelFunctionGroup = new FunctionGroup(BlankBayLabelFunctionGroupId);

            // Twelve blank entries match the twelve strips given to each real bay group.
            for (int i = 1; i <= backFaceChanCount; ++i)
            {
                bayLabelFunctionGroup.AddBlankFunctionGroup();
            }
        }

    }
}
