/*
 * Base for group builders that lay out strip function-panel groups. Each Create method comes as a
 * pair of overloads: one takes a title string and turns it into a display function id through
 * CommonFunctionStore, and the other takes a ready title id. Every pair ends in SplitToolbox,
 * which fills a group with a fixed order of slots: title, switch, switch label, encoder, encoder
 * press and encoder label, then an encoder-press label and a backstop slot when the console
 * options enable them, then four trailing blanks. Unused slots get NoFunctionId so later positions
 * stay fixed. BuildFunctionGroups also creates, once, static blank groups shared by all
 * subclasses.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared
{
    public abstract class DetailsFPFunctionsGroupBuilder : GroupBuilder
    {
        /// <summary>
        /// Static, so these are shared by every builder of every subclass, and null until the first
        /// BuildFunctionGroups call on any instance.
        /// </summary>
        private static FunctionGroup fpBlankFunctionGroup;
        private static FunctionGroup fpBlankSectionFunctionGroup;
        private static FunctionGroup fpBlankPageFunctionGroup;

        /// <summary>
        /// These return null until BuildFunctionGroups has run on some instance, so subclasses can
        /// read them only after that.
        /// </summary>
        protected static FunctionGroup BayBlankFPFunctionGroup { get { return fpBlankFunctionGroup; } }
        protected static FunctionGroup BayBlankFPSectionFunctionGroup { get { return fpBlankSectionFunctionGroup; } }
        protected static FunctionGroup BayBlankFPPageFunctionGroup { get { return fpBlankPageFunctionGroup; } }

        /// <summary>
        /// Only fpBlankFunctionGroup is tested: UpdateBuilder sets it together with the other two
        /// in one call, so a non-null value means the blank hierarchy exists.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            // Only build this once.
            if (fpBlankFunctionGroup == null)
            {
                UpdateBuilder();
            }
        }

        /// <summary>
        /// Switch-only group; the title is turned into a display function id and handed to the
        /// FunctionId overload.
        /// </summary>
        protected FunctionGroup CreateStripTopSwitchFunctionGroup(FunctionGroupId functionGroupId, string title,
                                                                    string switchFunctionName,
                                                                    AssignerRegularity? switchFunctionRegularity = null,
                                                                    int? switchFunctionRegular = null,
                                                                    int? switchFunctionIndex = null,
                                                                    AssignerFunctionLocation switchFunctionLocation = AssignerFunctionLocation.Unknown,
                                                                    string switchLabel = null,
                                                                    PagingFunction pagingFunction = null,
                                                                    EffectsRackType? effectsRackType = null)
        {
            return CreateStripTopSwitchFunctionGroup(functionGroupId, CommonFunctionStore.GetDisplayFunctionId(title),
                                                    switchFunctionName, switchFunctionRegularity, switchFunctionRegular, switchFunctionIndex, switchFunctionLocation, switchLabel,
                                                    pagingFunction, effectsRackType);
        }

        protected FunctionGroup CreateStripTopSwitchFunctionGroup(FunctionGroupId functionGroupId, FunctionId titleFunctionId,
                                                                    string switchFunctionName,
                                                                    AssignerRegularity? switchFunctionRegularity = null,
                                                                    int? switchFunctionRegular = null,
                                                                    int? switchFunctionIndex = null,
                                                                    AssignerFunctionLocation switchFunctionLocation = AssignerFunctionLocation.Unknown,
                                                                    string switchLabel = null,
                                                                    PagingFunction pagingFunction = null,
                                                                    EffectsRackType? effectsRackType = null)
        {
            // Null encoder name, encoder press id and backstop name make those slots NoFunctionId.
            // The regularity, regular, index and location are passed on unchanged to
            // GroupBuilderNetworkLocationHelpers.AddFunction for the switch.
            return SplitToolbox(functionGroupId,
                                titleFunctionId,
                                switchFunctionName, null,
                                switchFunctionRegularity, switchFunctionRegular, switchFunctionIndex, switchFunctionLocation, null, null,
                                switchLabel, null, null,
                                pagingFunction, effectsRackType);
        }

        /// <summary>
        /// Encoder-only group; the title is converted as in the other string overloads, and every
        /// other argument is passed through.
        /// </summary>
        protected FunctionGroup CreateStripEncoderFunctionGroup(FunctionGroupId functionGroupId, string title,
                                                                    string encoderFunctionName,
                                                                    AssignerRegularity? encoderFunctionRegularity = null,
                                                                    int? encoderFunctionRegular = null,
                                                                    int? encoderFunctionIndex = null,
                                                                    AssignerFunctionLocation encoderFunctionLocation = AssignerFunctionLocation.Unknown,
                                                                    FunctionId encoderPressFunctionId = null,
                                                                    string faderBackstopFunctionName = null,
                                                                    string encoderLabel = null,
                                                                    string encoderPressLabel = null,
                                                                    PagingFunction pagingFunction = null,
                                                                    EffectsRackType? effectsRackType = null)
        {
            return CreateStripEncoderFunctionGroup(functionGroupId, CommonFunctionStore.GetDisplayFunctionId(title),
                                                    encoderFunctionName,
                                                    encoderFunctionRegularity, encoderFunctionRegular, encoderFunctionIndex, encoderFunctionLocation, encoderPressFunctionId,
                                                    faderBackstopFunctionName,
                                                    encoderLabel, encoderPressLabel,
                                                    pagingFunction, effectsRackType);
        }

        protected FunctionGroup CreateStripEncoderFunctionGroup(FunctionGroupId functionGroupId, FunctionId titleFunctionId,
                                                                    string encoderFunctionName,
                                                                    AssignerRegularity? encoderFunctionRegularity = null,
                                                                    int? encoderFunctionRegular = null,
                                                                    int? encoderFunctionIndex = null,
                                                                    AssignerFunctionLocation encoderFunctionLocation = AssignerFunctionLocation.Unknown,
                                                                    FunctionId encoderPressFunctionId = null,
                                                                    string faderBackstopFunctionName = null,
                                                                    string encoderLabel = null,
                                                                    string encoderPressLabel = null,
                                                                    PagingFunction pagingFunction = null,
                                                                    EffectsRackType? effectsRackType = null)
        {
            // A null switch name blanks both the switch slot and its label slot. The encoder press
            // is a ready function id, while the backstop is a name resolved with the encoder's
            // network location.
            return SplitToolbox(functionGroupId,
                                titleFunctionId,
                                null, encoderFunctionName,
                                encoderFunctionRegularity, encoderFunctionRegular, encoderFunctionIndex, encoderFunctionLocation, encoderPressFunctionId, faderBackstopFunctionName,
                                null, encoderLabel, encoderPressLabel,
                                pagingFunction, effectsRackType);
        }

        /// <summary>
        /// Switch and encoder share one regularity, regular, index and location, so both must live
        /// at the same network location.
        /// </summary>
        protected FunctionGroup CreateStripTopSwitchAndEncoderFunctionGroup(FunctionGroupId functionGroupId, string title,
                                                                            string switchFunctionName, string encoderFunctionName,
                                                                            AssignerRegularity? functionRegularity = null,
                                                                            int? functionRegular = null,
                                                                            int? functionIndex = null,
                                                                            AssignerFunctionLocation functionLocation = AssignerFunctionLocation.Unknown,
                                                                            FunctionId encoderPressFunctionId = null,
                                                                            string faderBackstopFunctionName = null,
                                                                            string switchLabel = null, string encoderLabel = null, string encoderPressLabel = null,
                                                                            PagingFunction pagingFunction = null,
                                                                            EffectsRackType? effectsRackType = null)
        {
            return CreateStripTopSwitchAndEncoderFunctionGroup(functionGroupId, CommonFunctionStore.GetDisplayFunctionId(title),
                                                                switchFunctionName, encoderFunctionName,
                                                                functionRegularity, functionRegular, functionIndex, functionLocation, encoderPressFunctionId, faderBackstopFunctionName,
                                                                switchLabel, encoderLabel, encoderPressLabel,
                                                                pagingFunction, effectsRackType);
        }

        protected FunctionGroup CreateStripTopSwitchAndEncoderFunctionGroup(FunctionGroupId functionGroupId, FunctionId titleFunctionId,
                                                                            string switchFunctionName, string encoderFunctionName,
                                                                            AssignerRegularity? functionRegularity = null,
                                                                            int? functionRegular = null,
                                                                            int? functionIndex = null,
                                                                            AssignerFunctionLocation functionLocation = AssignerFunctionLocation.Unknown,
                                                                            FunctionId encoderPressFunctionId = null,
                                                                            string faderBackstopFunctionName = null,
                                                                            string switchLabel = null, string encoderLabel = null, string encoderPressLabel = null,
                                                                            PagingFunction pagingFunction = null,
                                                                            EffectsRackType? effectsRackType = null)
        {
            // Every argument is passed through unchanged, so this is the only Create form that can
            // fill both the switch and the encoder slots.
            return SplitToolbox(functionGroupId,
                                titleFunctionId, 
                                switchFunctionName, encoderFunctionName,
                                functionRegularity, functionRegular, functionIndex, functionLocation, encoderPressFunctionId, faderBackstopFunctionName,
                                switchLabel, encoderLabel, encoderPressLabel,
                                pagingFunction, effectsRackType);
        }

        /// <summary>
        /// Title-only group; the title string is converted and all other slots stay empty.
        /// </summary>
        protected FunctionGroup CreateStripTitleOnlyFunctionGroup(FunctionGroupId functionGroupId, string title,
                                                                    PagingFunction pagingFunction = null,
                                                                    EffectsRackType? effectsRackType = null)
        {
            return CreateStripTitleOnlyFunctionGroup(functionGroupId, CommonFunctionStore.GetDisplayFunctionId(title), pagingFunction, effectsRackType);
        }

        protected FunctionGroup CreateStripTitleOnlyFunctionGroup(FunctionGroupId functionGroupId, FunctionId titleFunctionId,
                                                                    PagingFunction pagingFunction = null,
                                                                    EffectsRackType? effectsRackType = null)
        {
            // The regularity, regular, index and location given here are never used, because the
            // switch, encoder and backstop names are all null. The result is the title followed by
            // NoFunctionId in every other slot.
            return SplitToolbox(functionGroupId,
                                titleFunctionId,
                                null, /* switchFunctionName */ null, /* encoderFunctionName */
                                default(AssignerRegularity), 0, 0, AssignerFunctionLocation.Unknown, null, null,
                                null, null, null,
                                pagingFunction, effectsRackType);
        }

        // Splits FPToolbox functionGroups into headings, switches and encoders.
        private FunctionGroup SplitToolbox(FunctionGroupId functionGroupId,
                                            FunctionId titleFunctionId,
                                            string switchFunctionName,
                                            string encoderFunctionName,
                                            AssignerRegularity? functionRegularity,
                                            int? functionRegular,
                                            int? functionIndex,
                                            AssignerFunctionLocation functionLocation,
                                            FunctionId encoderPressFunctionId,
                                            string faderBackstopFunctionName,
                                            string switchLabel = null,
                                            string encoderLabel = null,
                                            string encoderPressLabel = null,
                                            PagingFunction pagingFunction = null,
                                            EffectsRackType? effectsRackType = null)
        {
            // Worked count: with both option slots enabled, a switch-and-encoder group holds 12
            // functions (title, switch, switch label, encoder, press, encoder label, press label,
            // backstop, four blanks); with neither option enabled it holds 10.
            FunctionGroup fg;

            // A paging function takes precedence: if both a paging function and an effects rack
            // type are given, a BusPageFunctionGroup is built and the rack type is ignored. With
            // neither, a plain FunctionGroup is used.
            if (pagingFunction != null)
            {
                fg = new BusPageFunctionGroup(functionGroupId, pagingFunction);
            }
            else if (effectsRackType != null)
            {
                fg = new EffectFunctionGroup(functionGroupId, effectsRackType.Value, null);
            }
            else
            {
                fg = new FunctionGroup(functionGroupId);
            }
            // The title always fills the first slot, whatever the group type.
            fg.AddFunction(titleFunctionId);

            // The switch and its label are handled together: with no switch name both slots are
            // blank, and any switchLabel is ignored.
            if (switchFunctionName != null)
            {
                GroupBuilderNetworkLocationHelpers.AddFunction(fg, switchFunctionName, functionRegularity, functionRegular, functionIndex, functionLocation);
                fg.AddFunction(switchLabel == null ? NoFunctionId : CommonFunctionStore.GetDisplayFunctionId(switchLabel));
            }
            else
            {
                fg.AddFunction(NoFunctionId);
                fg.AddFunction(NoFunctionId);
            }

            // The encoder is resolved with the same regularity, regular, index and location as the
            // switch.
            if (encoderFunctionName != null)
            {
                GroupBuilderNetworkLocationHelpers.AddFunction(fg, encoderFunctionName, functionRegularity, functionRegular, functionIndex, functionLocation);
            }
            else
            {
                fg.AddFunction(NoFunctionId);
            }

            // Added as given, unlike the switch, encoder and backstop, which are resolved from
            // names.
            fg.AddFunction(encoderPressFunctionId ?? NoFunctionId);

            // Added whether or not an encoder is present, so a label can appear over an empty
            // encoder slot.
            fg.AddFunction(encoderLabel==null ? NoFunctionId : CommonFunctionStore.GetDisplayFunctionId(encoderLabel));

            // This slot, like the backstop slot below, exists only when its option is on, so each
            // disabled option moves every later slot forward by one position.
            if (Options.Options.HasFunctionPanelGroupEncoderPressLabels)
            {
                fg.AddFunction(encoderPressLabel == null ? NoFunctionId : CommonFunctionStore.GetDisplayFunctionId(encoderPressLabel));
            }

            if (Options.Options.HasBackstopPfl)
            {
                // With backstop enabled but no name given, the slot is still kept as NoFunctionId
                // so the trailing positions do not move.
                if (faderBackstopFunctionName != null)
                {
                    GroupBuilderNetworkLocationHelpers.AddFunction(fg, faderBackstopFunctionName, functionRegularity, functionRegular, functionIndex, functionLocation);
                }
                else
                {
                    fg.AddFunction(NoFunctionId);
                }
            }

            // Four trailing blank slots are appended to every group, whatever the arguments or
            // options.
            fg.AddFunction(NoFunctionId);
            fg.AddFunction(NoFunctionId);
            fg.AddFunction(NoFunctionId);
            fg.AddFunction(NoFunctionId);

            return fg;
        }

        /// <summary>
        /// Builds the blank hierarchy: a group holding a section group, which in turn holds a page
        /// group with twelve blank child groups. All three use the PerConsole specifier with
        /// regular 0 and index 0 and differ only by name.
        /// </summary>
        private void UpdateBuilder()
        {
            var childSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);

            // Assigned first; BuildFunctionGroups takes a non-null value of this field to mean
            // that the hierarchy has been built.
            fpBlankFunctionGroup = new FunctionGroup(childSpecifier.ToFunctionGroupId("BayFPBlankFunctions"));
            fpBlankSectionFunctionGroup = new FunctionGroup(childSpecifier.ToFunctionGroupId("BayFPBlankFunctionsSection"));
            fpBlankFunctionGroup.AddFunctionGroup(fpBlankSectionFunctionGroup);

            fpBlankPageFunctionGroup = new FunctionGroup(childSpecifier.ToFunctionGroupId("BayFPBlankFunctionsPage"));
            fpBlankSectionFunctionGroup.AddFunctionGroup(fpBlankPageFunctionGroup);

            // The page receives exactly twelve blank child groups, added in order by
            // AddBlankFunctionGroup.
            for (int ix = 0; ix < 12; ix++)
            {
                fpBlankPageFunctionGroup.AddBlankFunctionGroup();
            }
        }
    }
}
