namespace BrariTor
{
    internal partial class OverloadableSignalMeterBar : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal BrariTor.OverloadableSignalMeterBar meterBarControl;
        internal System.Windows.Controls.Grid layoutRoot;
        internal System.Windows.Shapes.Rectangle overdriveRectangle;
        internal System.Windows.Controls.Border overdriveBorder;
        internal System.Windows.Controls.Border overdriveFrame;
        internal System.Windows.Controls.Grid topMeterGrid;
        internal System.Windows.Controls.Image topMeterImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle topMeterMask;
        internal System.Windows.Shapes.Rectangle topPeakHold;
        internal System.Windows.Controls.Border topMeterBorder;
        internal System.Windows.Shapes.Rectangle overloadRectangle;
        internal System.Windows.Controls.Border overloadBorder;
        internal System.Windows.Controls.Border overloadFrame;
        internal System.Windows.Controls.Grid bottomMeterGrid;
        internal System.Windows.Controls.Image bottomMeterImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle bottomMeterMask;
        internal System.Windows.Shapes.Rectangle bottomPeakHold;
        internal System.Windows.Controls.Border bottomMeterBorder;

        private bool _contentLoaded;

        public OverloadableSignalMeterBar()
        {
            this.InitializeComponent();
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send) { Interval = System.TimeSpan.FromMilliseconds(PRIRORA.MeterSlotsLib.MeterSettings.METER_UPDATE_MS), IsEnabled = true };
            }
        }
        /// <summary>
        /// Gets or sets the bar no
        /// </summary>
        public int BarNo
        {
            get
            {
                return (int)this.GetValue(BarNoProperty);
            }
            set
            {
                this.SetValue(BarNoProperty, value);
            }
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/overloadablesignalmeterbar.xaml", System.UriKind.Relative);

#line 1 "..\..\..\..\..\..\..\helperusercontrols\OverloadableSignalMeterBar.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.meterBarControl = ((BrariTor.OverloadableSignalMeterBar)(target));

#line 34 "..\..\..\..\..\..\..\helperusercontrols\OverloadableSignalMeterBar.xaml"
                    this.meterBarControl.Loaded += new System.Windows.RoutedEventHandler(this.OnLoad);

#line default
#line hidden

#line 34 "..\..\..\..\..\..\..\helperusercontrols\OverloadableSignalMeterBar.xaml"
                    this.meterBarControl.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnload);

#line default
#line hidden

#line 34 "..\..\..\..\..\..\..\helperusercontrols\OverloadableSignalMeterBar.xaml"
                    this.meterBarControl.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnVisibilityChanged);

#line default
#line hidden
                    return;
                case 2:
                    this.layoutRoot = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.overdriveRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 4:
                    this.overdriveBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 5:
                    this.overdriveFrame = ((System.Windows.Controls.Border)(target));
                    return;
                case 6:
                    this.topMeterGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 7:
                    this.topMeterImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 8:
                    this.topMeterMask = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
                    return;
                case 9:
                    this.topPeakHold = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 10:
                    this.topMeterBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 11:
                    this.overloadRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 12:
                    this.overloadBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 13:
                    this.overloadFrame = ((System.Windows.Controls.Border)(target));
                    return;
                case 14:
                    this.bottomMeterGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 15:
                    this.bottomMeterImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 16:
                    this.bottomMeterMask = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
                    return;
                case 17:
                    this.bottomPeakHold = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 18:
                    this.bottomMeterBorder = ((System.Windows.Controls.Border)(target));
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
