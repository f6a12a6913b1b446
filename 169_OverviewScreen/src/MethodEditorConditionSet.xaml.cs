/*
 * Selects this channel strip on focus, touch down, or a non-stylus left mouse press. SelectStrip
 * reads the link mode from the main window's view model: path-level linking sends the bar-select
 * command of the strip's own view model; any other mode hands the strip to the selection manager.
 */
using System.Windows;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
    public partial class MethodEditorConditionSet : ISelectionStrip
    {
        public MethodEditorConditionSet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be set before any selection outside path-level linking, since SelectStrip calls it
        /// unchecked.
        /// </summary>
        ISelectionManager ISelectionStrip.SelectionManager { get; set; }

        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
            => (DataContext as SymbolTypeConditionSet)?.GlobalStripControlsSelectSwitch;

        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

        private void SelectStrip()
        {
            // The cast below relies on this and throws without such a data context.
            PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is DriveLoaderConditionSet);
            var mainMode = ((DriveLoaderConditionSet)Application.Current.MainWindow.DataContext).OverviewScreenControlsLinkMode.Value;
            switch (mainMode)
            {
                case PathLinkMode.LinkOnPathLevel:
                    (DataContext as SymbolTypeConditionSet)?.OverviewBarSelect.SendOn();
                    break;

                default:
                    ((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
                    break;
            }
        }

        private void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e)
        {
            SelectStrip();
        }

        private void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            SelectStrip();
        }

        private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Only use mouse events, no stylus
            if (e.StylusDevice != null)
            {
                return;
            }

            SelectStrip();
        }
    }
}
