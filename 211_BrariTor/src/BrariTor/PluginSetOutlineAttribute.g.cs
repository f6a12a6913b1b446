#pragma warning disable 1591

namespace BrariTor {
    
    
    /// <summary>
    /// OverloadableSignalMeterBar
    /// </summary>
    internal partial class OverloadableSignalMeterBar : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        
        
        #line 6 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal BrariTor.OverloadableSignalMeterBar meterBar;
        
        #line default
        #line hidden
        
        #line 19 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Grid rootGrid;
        
        #line default
        #line hidden
        
        #line 21 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Shapes.Rectangle overload6dBIndicator;
        
        #line default
        #line hidden
        
        #line 64 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Border overload6dBBorder;
        
        #line default
        #line hidden
        
        #line 68 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Border headerBorder;
        
        #line default
        #line hidden
        
        #line 88 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Grid upperGrid;
        
        #line default
        #line hidden
        
        #line 89 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Image upperImage;
        
        #line default
        #line hidden
        
        #line 92 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal PRIRORA.WpfCustomControls.OpacityRectangle upperMask;
        
        #line default
        #line hidden
        
        #line 97 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Shapes.Rectangle upperPeakMarker;
        
        #line default
        #line hidden
        
        #line 111 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Border upperBorder;
        
        #line default
        #line hidden
        
        #line 114 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Shapes.Rectangle overload0dBIndicator;
        
        #line default
        #line hidden
        
        #line 136 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Border overload0dBBorder;
        
        #line default
        #line hidden
        
        #line 153 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Border lowerBorder;
        
        #line default
        #line hidden
        
        #line 156 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Grid lowerGrid;
        
        #line default
        #line hidden
        
        #line 157 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Image lowerImage;
        
        #line default
        #line hidden
        
        #line 160 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal PRIRORA.WpfCustomControls.OpacityRectangle lowerMask;
        
        #line default
        #line hidden
        
        #line 166 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Shapes.Rectangle lowerPeakMarker;
        
        #line default
        #line hidden
        
        #line 180 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
        internal System.Windows.Controls.Border footerBorder;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/overloada" +
                    "blesignalmeterbar.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.meterBar = ((BrariTor.OverloadableSignalMeterBar)(target));
            
            #line 9 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            this.meterBar.Loaded += new System.Windows.RoutedEventHandler(this.OnLoad);
            
            #line default
            #line hidden
            
            #line 10 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            this.meterBar.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnload);
            
            #line default
            #line hidden
            
            #line 10 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            this.meterBar.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnVisibilityChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.rootGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.overload6dBIndicator = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 4:
            this.overload6dBBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 5:
            this.headerBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.upperGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 7:
            this.upperImage = ((System.Windows.Controls.Image)(target));
            return;
            case 8:
            this.upperMask = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 9:
            this.upperPeakMarker = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 10:
            this.upperBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 11:
            this.overload0dBIndicator = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 12:
            this.overload0dBBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 13:
            this.lowerBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 14:
            this.lowerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.lowerImage = ((System.Windows.Controls.Image)(target));
            return;
            case 16:
            this.lowerMask = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 17:
            this.lowerPeakMarker = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 18:
            this.footerBorder = ((System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
