#pragma warning disable 1591

namespace OverviewScreen {
    /// <summary>
    /// MenuItemSymbolSite
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed class MenuItemSymbolSite : global::System.Windows.Markup.InternalTypeHelper {

        public MenuItemSymbolSite() {
        }

        [global::System.Diagnostics.DebuggerHiddenAttribute()]
        protected override object CreateInstance(global::System.Type type, global::System.Globalization.CultureInfo culture) {
            return global::System.Activator.CreateInstance(type, global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.CreateInstance | global::System.Reflection.BindingFlags.NonPublic, null, null, culture);
        }

        protected override object GetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, global::System.Globalization.CultureInfo culture) {
            return propertyInfo.GetValue(target, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }

        protected override void SetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, object value, global::System.Globalization.CultureInfo culture) {
            propertyInfo.SetValue(target, value, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }

        protected override global::System.Delegate CreateDelegate(global::System.Type delegateType, object target, string handler) {
            return ((global::System.Delegate)(target.GetType().InvokeMember("_CreateDelegate", (global::System.Reflection.BindingFlags.NonPublic | (global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.InvokeMethod)), null, target, new object[] {
                        delegateType,
                        handler})));
        }

        protected override void AddEventHandler(global::System.Reflection.EventInfo eventInfo, object target, global::System.Delegate handler) {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}

namespace OverviewScreen {

    public class ToolbarInfoSymbolSite : System.Windows.Application {
        private bool _contentLoaded;
        private readonly DeploymentTypeSymbolSite overviewScreenApp = new DeploymentTypeSymbolSite();

        private DeploymentTypeSymbolSite OverviewScreenApp {
            get {
                return overviewScreenApp;
            }
        }

        private void AppStartup(object sender, System.Windows.StartupEventArgs args) {
            OverviewScreenApp.AppStartup(this, sender, args);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.AppStartup);
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.STAThreadAttribute()]
        public static void Main() {
            ToolbarInfoSymbolSite app = new ToolbarInfoSymbolSite();
            app.InitializeComponent();
            app.Run();
        }
    }
}

namespace OverviewScreen {
    /// <summary>
    /// RegistryStackSymbolSite
    /// </summary>
    public class RegistryStackSymbolSite : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        private readonly global::System.Windows.Data.Binding iconBinding;
        private readonly global::System.Windows.Data.Binding zoomModeBinding;
        internal global::System.Windows.Controls.Image iconImage;
        private bool _contentLoaded;

        public RegistryStackSymbolSite() {
            InitializeComponent();
            iconImage.VerticalAlignment = global::System.Windows.VerticalAlignment.Top;
            iconImage.HorizontalAlignment = global::System.Windows.HorizontalAlignment.Center;
            iconImage.IsHitTestVisible = false;
            iconImage.UseLayoutRounding = true;
            iconBinding = new global::System.Windows.Data.Binding {
                Source = "Interop_MenuBarIcon_Red.png",
                Converter = global::PRIRORA.GUIUtils.Images.BitmapImageConverter.Instance,
                ConverterParameter = global::PRIRORA.GUIUtils.Images.BitmapImageCache.ImageCategory.Interop,
            };
            zoomModeBinding = new global::System.Windows.Data.Binding {
                Source = "Interop_MenuBarIcon_Red_2x.png",
                Converter = global::PRIRORA.GUIUtils.Images.BitmapImageConverter.Instance,
                ConverterParameter = global::PRIRORA.GUIUtils.Images.BitmapImageCache.ImageCategory.Interop,
            };
            iconImage.SetBinding(global::System.Windows.Controls.Image.SourceProperty, iconBinding);
            iconImage.Margin = s_iconImageMargin;
            iconImage.Height = iconImage.Width = s_iconImageHeight;
        }

        private static readonly double s_iconImageHeight = 18;
        private static readonly double s_iconImageZoomModeHeight = 35;
        private static readonly global::System.Windows.Thickness s_iconImageMargin = new global::System.Windows.Thickness(0, 10, 0, 0);
        private static readonly global::System.Windows.Thickness s_iconImageZoomModeMargin = new global::System.Windows.Thickness(0, 20, 0, 0);
        public static readonly global::System.Windows.DependencyProperty ZoomModeProperty = global::System.Windows.DependencyProperty.Register("ZoomMode", typeof(bool), typeof(RegistryStackSymbolSite), new global::System.Windows.PropertyMetadata(false, (a, b) => {
           ((RegistryStackSymbolSite)a).UpdateZoomMode();
       }));

        public bool ZoomMode {
            get {
                return (bool)GetValue(ZoomModeProperty);
            }

            set {
                SetValue(ZoomModeProperty, value);
            }
        }

        private void UpdateZoomMode() {
            iconImage.SetBinding(global::System.Windows.Controls.Image.SourceProperty, ZoomMode ? this.zoomModeBinding : this.iconBinding);
            iconImage.Margin = ZoomMode ? s_iconImageZoomModeMargin : s_iconImageMargin;
            iconImage.Height = iconImage.Width = ZoomMode ? s_iconImageZoomModeHeight : s_iconImageHeight;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/controls/overviewdspdeallocatedbar.xaml", System.UriKind.Relative);
            

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.iconImage = ((global::System.Windows.Controls.Image)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace OverviewScreen {
    /// <summary>
    /// DockingPaneLoaderSymbolSite
    /// </summary>
    public class DockingPaneLoaderSymbolSite : global::System.Windows.Controls.UserControl, global::PRIRORA.ViewModel.Channel.ISelectionStrip, global::System.Windows.Markup.IComponentConnector {
        private global::PRIRORA.ViewModel.Channel.ISelectionManager selectionManager;
        private FormSerializerSymbolSite channelBarViewModel;
        private RegistryStackSymbolSite dspDeallocatedControl;
        private bool dspDeallocatedControlShown;
        internal DockingPaneLoaderSymbolSite overviewChannelBar;
        internal global::System.Windows.Controls.Canvas dspDeallocatedCanvas;
        internal global::System.Windows.Controls.RowDefinition metersRow;
        internal global::System.Windows.Controls.RowDefinition spacerRow1;
        internal global::System.Windows.Controls.RowDefinition spacerRow2;
        internal global::System.Windows.Controls.RowDefinition spacerRow3;
        internal global::System.Windows.Controls.RowDefinition spacerRow4;
        internal global::System.Windows.Controls.RowDefinition buttonRow1;
        internal global::System.Windows.Controls.RowDefinition buttonRow2;
        internal global::System.Windows.Controls.RowDefinition buttonRow3;
        internal global::System.Windows.Controls.RowDefinition lowerRow;
        internal global::System.Windows.Controls.RowDefinition captionRow;
        internal FormInvokerSymbolSite signalMeter;
        internal global::PRIRORA.BrariTor.Views.OverviewButton overviewButton1;
        internal global::PRIRORA.BrariTor.Views.OverviewButton overviewButton2;
        internal global::System.Windows.Controls.Border border1;
        internal global::PRIRORA.BrariTor.Views.OverviewButton overviewButton3;
        internal global::PRIRORA.BrariTor.Views.OverviewButton overviewButton4;
        internal global::System.Windows.Controls.Border border2;
        private bool _contentLoaded;

        public DockingPaneLoaderSymbolSite() {
            InitializeComponent();
            spacerRow1.Height = s_grindLength8Pt;
            spacerRow2.Height = s_grindLength8Pt;
            spacerRow3.Height = s_grindLength4Pt;
            spacerRow4.Height = s_grindLength11Pt;
            metersRow.Height = s_grindLength47Pt;
            signalMeter.Height = s_signalMeterHeight;
            buttonRow1.Height = s_grindLength14Pt;
            buttonRow2.Height = s_grindLength14Pt;
            buttonRow3.Height = s_grindLength14Pt;
            lowerRow.Height = s_grindLength43Pt;
            captionRow.Height = s_grindLength12Pt;
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(OverviewChannelBar_DataContextChanged);
        }

        private static readonly double s_dspDeallocatedControlStdWidth = 24;
        private static readonly double s_dspDeallocatedControlZoomModeWidth = 46;
        private static readonly double s_dspDeallocatedControlStdHeight = 182;
        private static readonly double s_dspDeallocatedControlZoomModeHeight = 358;
        private static readonly double s_signalMeterHeight = 46;
        private static readonly double s_signalMeterZoomModeHeight = 90;
        private static readonly double s_signalMeterExpandedHeight = 120;
        private static readonly double s_signalMeterZoomModeExpandedHeight = 241;

        private static readonly global::System.Windows.GridLength s_grindLength0Pt = new System.Windows.GridLength(0);
        private static readonly global::System.Windows.GridLength s_grindLength4Pt = new System.Windows.GridLength(4);
        private static readonly global::System.Windows.GridLength s_grindLength8Pt = new System.Windows.GridLength(8);
        private static readonly global::System.Windows.GridLength s_grindLength11Pt = new System.Windows.GridLength(11);
        private static readonly global::System.Windows.GridLength s_grindLength12Pt = new System.Windows.GridLength(12);
        private static readonly global::System.Windows.GridLength s_grindLength16Pt = new System.Windows.GridLength(16);
        private static readonly global::System.Windows.GridLength s_grindLength22Pt = new System.Windows.GridLength(22);
        private static readonly global::System.Windows.GridLength s_grindLength26Pt = new System.Windows.GridLength(26);
        private static readonly global::System.Windows.GridLength s_grindLength92Pt = new System.Windows.GridLength(92);
        private static readonly global::System.Windows.GridLength s_grindLength47Pt = new System.Windows.GridLength(47);
        private static readonly global::System.Windows.GridLength s_grindLength28Pt = new System.Windows.GridLength(28);
        private static readonly global::System.Windows.GridLength s_grindLength14Pt = new System.Windows.GridLength(14);
        private static readonly global::System.Windows.GridLength s_grindLength86Pt = new System.Windows.GridLength(86);
        private static readonly global::System.Windows.GridLength s_grindLength43Pt = new System.Windows.GridLength(43);
        private static readonly global::System.Windows.GridLength s_overviewChannelBarExpandedMetersRowHeight = new System.Windows.GridLength(121);
        private static readonly global::System.Windows.GridLength s_overviewChannelBarExpandedMetersRowZoomModeHeight = new System.Windows.GridLength(240);

        public static readonly global::System.Windows.DependencyProperty ZoomModeProperty = global::System.Windows.DependencyProperty.Register("ZoomMode", typeof(bool), typeof(DockingPaneLoaderSymbolSite), new global::System.Windows.PropertyMetadata(false, (a, b) => {
           ((DockingPaneLoaderSymbolSite)a).UpdateZoomMode();
       }));
        public static readonly global::System.Windows.DependencyProperty OverviewMeterIsExpandedProperty = global::System.Windows.DependencyProperty.Register("OverviewMeterIsExpanded", typeof(bool), typeof(DockingPaneLoaderSymbolSite), new global::System.Windows.PropertyMetadata(false, (a, b) => {
           ((DockingPaneLoaderSymbolSite)a).UpdateMeterRows();
       }));


        #region ISelectionStrip Implementation

        global::PRIRORA.ViewModel.Channel.ISelectionManager global::PRIRORA.ViewModel.Channel.ISelectionStrip.SelectionManager {
            get {
                return selectionManager;
            }

            set {
                selectionManager = value;
            }
        }

        global::PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel global::PRIRORA.ViewModel.Channel.ISelectionStrip.SelectSwitch {
            get {
                FormSerializerSymbolSite vm = DataContext as FormSerializerSymbolSite;
                return (vm != null) ? vm.GlobalStripControlsSelectSwitch : null;
            }
        }

        bool global::PRIRORA.ViewModel.Channel.ISelectionStrip.HasTouches {
            get {
                return AreAnyTouchesOver;
            }
        }

        #endregion

        private FormSerializerSymbolSite ChannelBarViewModel {
            get {
                return channelBarViewModel;
            }

            set {
                channelBarViewModel = value;
            }
        }

        public bool ZoomMode {
            get {
                return (bool)GetValue(ZoomModeProperty);
            }

            set {
                SetValue(ZoomModeProperty, value);
            }
        }

        private void UpdateZoomMode() {
            buttonRow1.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            buttonRow2.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            buttonRow3.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            captionRow.Height = ZoomMode ? s_grindLength26Pt : s_grindLength12Pt;
            UpdateMeterRows();
            UpdateDspDeallocatedControlSize();
        }

        public bool OverviewMeterIsExpanded {
            get {
                return (bool)GetValue(OverviewMeterIsExpandedProperty);
            }

            set {
                SetValue(OverviewMeterIsExpandedProperty, value);
            }
        }

        private void UpdateMeterRows() {
            signalMeter.Margin = ZoomMode ? new System.Windows.Thickness(3, 2, 3, 0) : new System.Windows.Thickness(2, 1, 2, 0);

            if (OverviewMeterIsExpanded) {
                metersRow.Height = ZoomMode ? s_overviewChannelBarExpandedMetersRowZoomModeHeight : s_overviewChannelBarExpandedMetersRowHeight;

                signalMeter.Height = ZoomMode ? s_signalMeterZoomModeExpandedHeight : s_signalMeterExpandedHeight;
                spacerRow1.Height = spacerRow2.Height = spacerRow3.Height = spacerRow4.Height = lowerRow.Height = s_grindLength0Pt;
            }
            else {
                metersRow.Height = ZoomMode ? s_grindLength92Pt : s_grindLength47Pt;

                signalMeter.Height = ZoomMode ? s_signalMeterZoomModeHeight : s_signalMeterHeight;
                spacerRow1.Height = ZoomMode ? s_grindLength16Pt : s_grindLength8Pt;
                spacerRow2.Height = ZoomMode ? s_grindLength16Pt : s_grindLength8Pt;
                spacerRow3.Height = ZoomMode ? s_grindLength8Pt : s_grindLength4Pt;
                spacerRow4.Height = ZoomMode ? s_grindLength22Pt : s_grindLength11Pt;
                lowerRow.Height = ZoomMode ? s_grindLength86Pt : s_grindLength43Pt;
            }
        }

        private void OverviewChannelBar_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            if (ChannelBarViewModel != null) {
                ChannelBarViewModel.DSPDeallocated.BoolStateChanged -= DspDeallocated_BoolStateChanged;
            }
           
            if (DataContext is FormSerializerSymbolSite context) {
               
                ChannelBarViewModel = context;
               
                ChannelBarViewModel.DSPDeallocated.BoolStateChanged += DspDeallocated_BoolStateChanged;
               
                UpdateDspDeallocatedControl();
            }
        }

        private void DspDeallocated_BoolStateChanged(object o, System.EventArgs args) {
            UpdateDspDeallocatedControl();
        }

        private void UpdateDspDeallocatedControl() {
            if (ChannelBarViewModel == null) {
                return;
            }

            if (dspDeallocatedControl == null) {
                RegistryStackSymbolSite control = new RegistryStackSymbolSite {
                    Width = dspDeallocatedCanvas.Width,
                    Height = dspDeallocatedCanvas.Height,
                    ZoomMode = ZoomMode,
                };
                dspDeallocatedControl = control;
            }

            var dspDeallocated = ChannelBarViewModel.DSPDeallocated.BoolLedState;

            if (dspDeallocated && !dspDeallocatedControlShown) {
                UpdateDspDeallocatedControlSize();
                dspDeallocatedCanvas.Children.Insert(0, dspDeallocatedControl);
                dspDeallocatedControlShown = true;
            }
            else if (!dspDeallocated && dspDeallocatedControlShown) {
                dspDeallocatedCanvas.Children.Remove(dspDeallocatedControl);
                dspDeallocatedControlShown = false;
            }
        }

        private void UpdateDspDeallocatedControlSize() {
            if (ChannelBarViewModel == null || !ChannelBarViewModel.DSPDeallocated.BoolLedState || dspDeallocatedControl == null) {
                return;
            }

            dspDeallocatedControl.SetValue(WidthProperty, ZoomMode ? s_dspDeallocatedControlZoomModeWidth : s_dspDeallocatedControlStdWidth);
            dspDeallocatedControl.SetValue(HeightProperty, ZoomMode ? s_dspDeallocatedControlZoomModeHeight : s_dspDeallocatedControlStdHeight);
            dspDeallocatedControl.SetValue(RegistryStackSymbolSite.ZoomModeProperty, ZoomMode);
        }

        private void SelectChannelBar() {
            PRIRORA.UtilsLib.PriroraAssert.Assert(System.Windows.Application.Current.MainWindow?.DataContext is MemoryDictionarySymbolSite);
            MemoryDictionarySymbolSite viewModel = (MemoryDictionarySymbolSite)System.Windows.Application.Current.MainWindow.DataContext;

            if (viewModel.OverviewScreenControlsLinkMode.Value == PRIRORA.NetworkTypes.Enums.PathLinkMode.SiPath) {
                (DataContext as FormSerializerSymbolSite)?.OverviewBarSelect.SendOn();
            }
            else {
                ((global::PRIRORA.ViewModel.Channel.ISelectionStrip)this).SelectionManager.PerformManagedSelection((global::PRIRORA.ViewModel.Channel.ISelectionStrip)this);
            }
        }

        private void OverviewChannelBar_OnGotFocus(object sender, System.Windows.RoutedEventArgs e) {
            SelectChannelBar();
        }

        private void OverviewChannelBar_OnPreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e) {
            SelectChannelBar();
        }

        private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (e.StylusDevice != null) {
                return;
            }

            SelectChannelBar();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/controls/overviewchannelbar.xaml", System.UriKind.Relative);
            

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.overviewChannelBar = ((global::OverviewScreen.DockingPaneLoaderSymbolSite)(target));
            this.overviewChannelBar.GotFocus += new System.Windows.RoutedEventHandler(this.OverviewChannelBar_OnGotFocus);
            this.overviewChannelBar.PreviewTouchDown += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.OverviewChannelBar_OnPreviewTouchDown);
            this.overviewChannelBar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OverviewChannelBar_OnMouseLeftButtonDown);
            return;
            case 2:
            this.dspDeallocatedCanvas = ((global::System.Windows.Controls.Canvas)(target));
            return;
            case 3:
            this.metersRow = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 4:
            this.spacerRow1 = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 5:
            this.spacerRow2 = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 6:
            this.spacerRow3 = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 7:
            this.spacerRow4 = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 8:
            this.buttonRow1 = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 9:
            this.buttonRow2 = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 10:
            this.buttonRow3 = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 11:
            this.lowerRow = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 12:
            this.captionRow = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 13:
            this.signalMeter = ((global::OverviewScreen.FormInvokerSymbolSite)(target));
            return;
            case 14:
            this.overviewButton1 = ((global::PRIRORA.BrariTor.Views.OverviewButton)(target));
            return;
            case 15:
            this.overviewButton2 = ((global::PRIRORA.BrariTor.Views.OverviewButton)(target));
            return;
            case 16:
            this.border1 = ((global::System.Windows.Controls.Border)(target));
            return;
            case 17:
            this.overviewButton3 = ((global::PRIRORA.BrariTor.Views.OverviewButton)(target));
            return;
            case 18:
            this.overviewButton4 = ((global::PRIRORA.BrariTor.Views.OverviewButton)(target));
            return;
            case 19:
            this.border2 = ((global::System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace OverviewScreen {
    /// <summary>
    /// PaneLayoutSymbolSite
    /// </summary>
    public class PaneLayoutSymbolSite : global::System.Windows.Controls.UserControl, global::PRIRORA.ViewModel.Channel.ISelectionBank, global::System.Windows.Markup.IComponentConnector {
        internal PaneLayoutSymbolSite overviewChannelGroup;
        internal global::System.Windows.Controls.RowDefinition wrapPanelRow;
        internal global::System.Windows.Controls.WrapPanel channelBarsWrapPanel;
        private bool _contentLoaded;

        public PaneLayoutSymbolSite() {
            InitializeComponent();
            Height = s_overviewChannelGroupHeight;
            Width = s_overviewChannelGroupWidth;
            Margin = s_stdMargin;
            wrapPanelRow.Height = s_overviewChannelBarsWrapPanelRowGridLength;
        }

        private static readonly global::System.Windows.Thickness s_stdMargin = new System.Windows.Thickness(0.1);
        private static readonly global::System.Windows.Thickness s_zoomMargin = new System.Windows.Thickness(0.2);

        private static readonly double s_overviewChannelGroupHeight = 196;
        private static readonly double s_overviewChannelGroupZoomModeHeight = 392;
        private static readonly double s_overviewChannelGroupWidth = 290;
        private static readonly double s_overviewChannelGroupZoomModeWidth = 580;

        private static readonly global::System.Windows.GridLength s_overviewChannelBarsWrapPanelRowGridLength = new System.Windows.GridLength(180, System.Windows.GridUnitType.Pixel);
        private static readonly global::System.Windows.GridLength s_overviewChannelBarsWrapPanelRowZoomModeGridLength = new System.Windows.GridLength(360, System.Windows.GridUnitType.Pixel);

        #region ISelectionBank Implementation

        System.Collections.Generic.IEnumerable<global::PRIRORA.ViewModel.Channel.ISelectionStrip> global::PRIRORA.ViewModel.Channel.ISelectionBank.Strips {
            get {
                return System.Linq.Enumerable.OfType<global::PRIRORA.ViewModel.Channel.ISelectionStrip>(channelBarsWrapPanel.Children);
            }
        }

        #endregion

        /// <summary>
        /// ZoomMode Property
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty ZoomModeProperty = global::System.Windows.DependencyProperty.Register("ZoomMode", typeof(bool), typeof(PaneLayoutSymbolSite), new global::System.Windows.PropertyMetadata(false, (a, b) => {
           ((PaneLayoutSymbolSite)a).UpdateZoomMode();
       }));

        public bool ZoomMode {
            get {
                return (bool)GetValue(ZoomModeProperty);
            }

            set {
                SetValue(ZoomModeProperty, value);
            }
        }

        private void UpdateZoomMode() {
            Height = ZoomMode ? s_overviewChannelGroupZoomModeHeight : s_overviewChannelGroupHeight;
            Width = ZoomMode ? s_overviewChannelGroupZoomModeWidth : s_overviewChannelGroupWidth;
            Margin = ZoomMode ? s_zoomMargin : s_stdMargin;
            wrapPanelRow.Height = ZoomMode ? s_overviewChannelBarsWrapPanelRowZoomModeGridLength : s_overviewChannelBarsWrapPanelRowGridLength;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/controls/overviewchannelgroup.xaml", System.UriKind.Relative);
            

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.overviewChannelGroup = ((global::OverviewScreen.PaneLayoutSymbolSite)(target));
            return;
            case 2:
            this.wrapPanelRow = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 3:
            this.channelBarsWrapPanel = ((global::System.Windows.Controls.WrapPanel)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace OverviewScreen {
    internal class StoreEventArgsSymbolSite : global::PRIRORA.ModalDialogLib.IModalDialogDisplay {
        public event global::PRIRORA.ModalDialogLib.DialogStatusChangeEventHandler DialogStatusChange;

        event global::System.EventHandler<global::PRIRORA.ModalDialogLib.DialogResponseDataEventArgs> global::PRIRORA.ModalDialogLib.IModalDialogDisplay.ResponseCallback {
            add {
            }

            remove {
            }
        }

        public void Display(global::PRIRORA.ModalDialogLib.DisplayData displayData) {
            if (DialogStatusChange != null) {
                DialogStatusChange(new global::PRIRORA.ModalDialogLib.DisplayData(displayData));
            }
        }

        public void Hide(global::System.Guid id) {
            if (DialogStatusChange != null) {
                DialogStatusChange(null);
            }
        }
    }
}
#pragma warning restore 1591
