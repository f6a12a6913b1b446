using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels.Common;

namespace PRIRORA.ChannelView.Controls.Live.Effects
{
    /// <summary>
    /// The effects presets browser placed over the effects page (109's EffectsView) and the details window's inserts
    /// (ChannelDetailsInsertView): it shows the presets' effects rack slot and closes through its view model
    /// (064's EffectsPresetsViewModel), whose CloseButtonClicked the placing views follow.
    /// Written from its callers.
    /// </summary>
    public partial class EffectsPresetsBrowserView : UserControl
    {
        public EffectsPresetsBrowserView()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as EffectsPresetsViewModel)?.Close();
        }
    }
}
