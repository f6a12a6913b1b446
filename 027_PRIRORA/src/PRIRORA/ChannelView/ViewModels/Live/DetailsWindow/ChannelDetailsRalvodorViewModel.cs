/*
 * Builds the path panel of a channel's details window around one ChannelConfigViewModel child. Its
 * selection switch is kept in SelectableViewControls under "RalvodorSelected" and, when turned on,
 * sets the shared presets view model's section to Path.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    using NetworkTypes;
    using UIFramework.Assigner;
    using ViewModel.Presets;

    public class ChannelDetailsRalvodorViewModel : SelectablePanelViewModel
    {
        #region Private Fields

        readonly LedSwitchAssignerControlViewModel selected;
        readonly ChannelConfigViewModel channelConfigViewModel;
        readonly PathPresetsViewModel presetsViewModel;

        #endregion

        #region Constructors

        public ChannelDetailsRalvodorViewModel(PathPresetsViewModel presets)
        {
            presetsViewModel = presets;

            this.SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>()
            {
                {"RalvodorSelected", selected = new LedSwitchAssignerControlViewModel()}
            };

            AddChildren(
                channelConfigViewModel = new ChannelConfigViewModel()
            );

            // Subscribed after the children are added; it needs only selected, which the
            // initializer above has already set.
            Selected.BoolLedStateChanged += OnSelectedChanged;
        }

        #endregion

        #region Public Properties

        public LedSwitchAssignerControlViewModel Selected { get { return selected; } }
        public ChannelConfigViewModel ChannelConfigViewModel { get { return channelConfigViewModel; } }

        #endregion

        #region Private Properties

        /// <summary>
        /// Turning the switch off does nothing; only turning it on changes the presets section,
        /// labelled "Path".
        /// </summary>
        private void OnSelectedChanged(object sender, System.EventArgs e)
        {
            if (Selected.BoolLedState)
                presetsViewModel.SetAvailableSection(PresetUISection.Path, "Path");
        }

        #endregion
    }
}
