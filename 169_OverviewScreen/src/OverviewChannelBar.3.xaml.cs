using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.BrariTor.Views;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
    public class ComponentResolverDatabaseEditor : UserControl, ISelectionStrip, System.Windows.Markup.IComponentConnector
    {
        internal ComponentResolverDatabaseEditor overviewChannelBar;
        internal RowDefinition meterRow;
        internal OverviewSignalMeter signalMeter;
        internal Grid meterGrid;
        internal System.Windows.Controls.Primitives.UniformGrid uniformGrid;
        internal Border outerBorder;
        internal Grid innerGrid;
        internal Border innerBorder;

        public ComponentResolverDatabaseEditor()
        {
            InitializeComponent();
        }

        #region ISelectionStrip

        private bool _contentLoaded;

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get { return selectionManager; }
            set { selectionManager = value; }
        }

        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (DataContext as DiskTypeDatabaseEditor)?.GlobalStripControlsSelectSwitch;

        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

        #endregion ISelectionStrip

        private ISelectionManager selectionManager;

        private void PerformSelection()
        {
            PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is ProcessProviderDatabaseEditor);
            if (((ProcessProviderDatabaseEditor)Application.Current.MainWindow.DataContext).OverviewScreenControlsLinkMode.Value == PathLinkMode.Disabled)
            {
                (DataContext as DiskTypeDatabaseEditor)?.OverviewBarSelect.SendOn();
                return;
            }
            ((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
        }

        private void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e)
        {
            PerformSelection();
        }

        private void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            PerformSelection();
        }

        private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignore event raised via MultiTouchDrivers.
            if (e.StylusDevice != null)
            {
                return;
            }

            PerformSelection();
        }

        #region Auto-Generated

        /// <summary>
        ///     InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            var resourceLocater = new System.Uri("/OverviewScreen;component/controls/overviewchannelbar.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        ///     InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    overviewChannelBar = (OverviewScreen.ComponentResolverDatabaseEditor)(target);
                    overviewChannelBar.GotFocus += this.OverviewChannelBar_OnGotFocus;

                    overviewChannelBar.PreviewTouchDown += this.OverviewChannelBar_OnPreviewTouchDown;

                    overviewChannelBar.MouseLeftButtonDown += this.OverviewChannelBar_OnMouseLeftButtonDown;

                    return;
                case 2:
                    meterRow = ((System.Windows.Controls.RowDefinition)(target));
                    return;
                case 3:
                    signalMeter = ((PRIRORA.BrariTor.Views.OverviewSignalMeter)(target));
                    return;
                case 4:
                    meterGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 5:
                    uniformGrid = ((System.Windows.Controls.Primitives.UniformGrid)(target));
                    return;
                case 6:
                    outerBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 7:
                    innerGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 8:
                    innerBorder = ((System.Windows.Controls.Border)(target));
                    return;
            }
            this._contentLoaded = true;
        }

        #endregion Auto-Generated
    }
}
