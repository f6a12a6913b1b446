/*
 * Builds the input panel of a channel's details window. Its selection switch sits in
 * SelectableViewControls under "InputSelected" and, when turned on, makes the shared presets view
 * model show the input section. The constructor creates the channel and talkback input details,
 * the output config controls and three route name lists as children. Load first loads the two
 * input details under their own prefixes, then binds the remaining controls by name in the same
 * per-console scope.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    using NetworkTypes;
    using UIFramework.Assigner;
    using ViewModel.Channel;
    using ViewModel.Presets;

    public class ChannelDetailsInputViewModel : SelectablePanelViewModel
    {
        #region privates
        
        readonly LedSwitchAssignerControlViewModel selected;
        readonly InputDetailsViewModel channelInputDetails;
        readonly TalkbackInputDetailsViewModel talkbackInputDetails;
        readonly LedSwitchAssignerControlViewModel talkbackOut;
        readonly LedAssignerControlViewModel outputConfigVisible;
        /// <summary>
        /// Declared as the general enum value name control, while the constructor stores a
        /// BusFeedPointNameAssignerControlViewModel in it.
        /// </summary>
        readonly EnumValueNameAssignerControlViewModel outputFeedPoint;
        readonly RouteNamesAssignerControlViewModel inputARouteNames;
        readonly RouteNamesAssignerControlViewModel inputBRouteNames;
        readonly RouteNamesAssignerControlViewModel outputRouteNames;
        readonly PathPresetsViewModel presetsViewModel;


        #endregion

        #region constructors

        public ChannelDetailsInputViewModel(PathPresetsViewModel presets)
        {
            presetsViewModel = presets;

            this.SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>()
            {
                {"InputSelected", selected = new LedSwitchAssignerControlViewModel()}
            };
            
            // Needs selected to have been assigned by the initializer above; otherwise Selected
            // would be null here.
            Selected.BoolLedStateChanged += OnSelectedChanged;
            
            AddChildren(
                channelInputDetails = new InputDetailsViewModel(),
                talkbackInputDetails = new TalkbackInputDetailsViewModel(),
                talkbackOut = new LedSwitchAssignerControlViewModel(),
                outputFeedPoint = new BusFeedPointNameAssignerControlViewModel(),
                outputConfigVisible = new LedAssignerControlViewModel(),
                inputARouteNames = new RouteNamesAssignerControlViewModel(),
                inputBRouteNames = new RouteNamesAssignerControlViewModel(),
                outputRouteNames = new RouteNamesAssignerControlViewModel()
                );
        }

        #endregion

        #region public performance

        public LedSwitchAssignerControlViewModel Selected { get { return selected; } }

        public InputDetailsViewModel ChannelInputDetails { get { return channelInputDetails; } }

        public TalkbackInputDetailsViewModel TalkbackInputDetails { get { return talkbackInputDetails; } }

        public LedSwitchAssignerControlViewModel TalkbackOut { get { return talkbackOut; } }

        public LedAssignerControlViewModel OutputConfigVisible { get { return outputConfigVisible; } }

        public EnumValueNameAssignerControlViewModel OutputFeedPoint { get { return outputFeedPoint; } }

        public RouteNamesAssignerControlViewModel InputARouteNames { get { return inputARouteNames; } }

        public RouteNamesAssignerControlViewModel InputBRouteNames { get { return inputBRouteNames; } }

        public RouteNamesAssignerControlViewModel OutputRouteNames { get { return outputRouteNames; } }

        #endregion

        #region private properties

        /// <summary>
        /// Acts only when the switch turns on. The label comes from
        /// PresetUISectionEx.FullDisplayName for the Input section, not from a literal as in the EQ
        /// and path panels.
        /// </summary>
        private void OnSelectedChanged(object sender, System.EventArgs e)
        {
            if (Selected.BoolLedState)
                presetsViewModel.SetAvailableSection(PresetUISection.Input, PresetUISectionEx.FullDisplayName(PresetUISection.Input));
        }

        #endregion

        #region loading methods

        public override void Load()
        {
            base.Load();
            // Per-console scope shared by every binding below and disposed when Load ends.
            using (var topScope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole) })
            {

                // Each details view model loads itself under its own prefix, "ChannelInput." or
                // "TalkbackInput.", before the flat controls are bound.
                topScope.ExtendAndLoad(new System.Collections.Generic.Dictionary<string, ILoadsInAssignerScope>()
                    {
                        { "ChannelInput.", ChannelInputDetails },
                        { "TalkbackInput.", TalkbackInputDetails },
                    });

                // The output config controls carry the "OutputConfig." prefix inside their names
                // rather than through an extended scope, while the route name lists use bare
                // names.
                topScope.BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
                        {
                            {TalkbackOut, "OutputConfig.TalkbackOut"},
                            {OutputConfigVisible, "OutputConfig.ConfigVisible"},
                            {OutputFeedPoint, "OutputConfig.FeedPoints"},
                            {InputARouteNames, "InputARouteNames"},
                            {InputBRouteNames, "InputBRouteNames"},
                            {OutputRouteNames, "OutputRouteNames"}
                        }
                     );
            }
        }

        #endregion
    }
}
