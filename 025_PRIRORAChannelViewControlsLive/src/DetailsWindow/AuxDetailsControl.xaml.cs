/*
 * Keeps the zero dB button grid placed over the point on the level fader's scale where the level's
 * zero position lies. It moves the grid when the view model changes or when that position changes,
 * and it forwards a click on the In button as an on/off press.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ChannelView.ViewModels.Live;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;
#pragma warning disable 108

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for AuxDetailsControl.xaml
    /// </summary>
    public partial class AuxDetailsControl : UserControl
    {
        private BusSendsViewModel propertyProviders;

        /// <summary>
        /// Width of the fader control that is not covered by its scale, split equally between its
        /// two sides.
        /// </summary>
        private const double FaderMarginOnSides = 35;

        public AuxDetailsControl()
        {
            InitializeComponent();

            DataContextChanged += DataContextSet;
        }

        private void DataContextSet(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler stays subscribed, so each DataContext change moves tracking of the zero
            // position from the previous view model to the current one.
            if (propertyProviders != null)
            {
                propertyProviders.Level.RealValueViewModel.Value.ZeroPositionChanged -= ZeroPositionChanged;
            }

            var vm = DataContext as BusSendsViewModel;

            if (vm != null)
            {
                propertyProviders = vm;
                // Positions the grid at once for the new view model rather than waiting for the
                // next change.
                ZeroPositionChanged(this, EventArgs.Empty);

                vm.Level.RealValueViewModel.Value.ZeroPositionChanged += ZeroPositionChanged;
            }
        }

        private void ZeroPositionChanged(object sender, EventArgs e)
        {
            var border = FindName("AuxDetailsFadersSection") as Border;
            var fader = FindName("LevelFader") as RealValueFaderView;
            var grid = FindName("ZerodBButtonGrid") as Grid;

            // If any of the named elements isn't found, the grid stays where it is.
            if (border != null && fader != null && grid != null)
            {
                var faderScaleActualWidth = fader.ActualWidth - FaderMarginOnSides;
                var borderWidthMungFaderScaleWidth = (border.ActualWidth - faderScaleActualWidth)/2;

                // The zero position counts as a fraction of 10 along the scale. A 300-wide border
                // and a 235-wide fader give a 200-wide scale that starts 50 in, so a zero position
                // of 7.5 lands at 50 + 150 = 200. A 40-wide grid then gets a left margin of 200 -
                // 21 = 179.
                var posiitonOffset = faderScaleActualWidth*(propertyProviders.Level.RealValueViewModel.Value.ZeroPosition/10);
                var faderPosition = borderWidthMungFaderScaleWidth + posiitonOffset;

                var wHalf = grid.ActualWidth/2 + 1;

                // The negative top margin lifts the grid 8 units above its normal position.
                grid.Margin = new Thickness(faderPosition - wHalf, -8, 1, 1);
            }
        }

        /// <summary>
        /// The null-conditional makes the click do nothing when DataContext is not a
        /// BusSendsViewModel.
        /// </summary>
        private void InButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((DataContext as BusSendsViewModel))?.SendOnOff.SendPress();
        }
    }
}
