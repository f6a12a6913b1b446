namespace OverviewScreen {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : PRIRORA.GUICommon.FrontPanelWindow, PRIRORA.ViewModel.Channel.ISelectionManager, System.Windows.Markup.IComponentConnector {
        
        
        #line 9 "..\..\..\MainWindow.xaml"
        internal OverviewScreen.MainWindow OverviewWindow;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\..\MainWindow.xaml"
        internal System.Windows.Controls.Grid ScreenBankMainGrid;
        
        #line default
        #line hidden
        
        
        #line 30 "..\..\..\MainWindow.xaml"
        internal System.Windows.Controls.ColumnDefinition SideColumn;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\..\MainWindow.xaml"
        internal System.Windows.Controls.WrapPanel BanksPanel;
        
        #line default
        #line hidden
        
        
        #line 72 "..\..\..\MainWindow.xaml"
        internal OverviewScreen.OverviewChannelGroupSampleControl SampleControl;
        
        #line default
        #line hidden
        
        
        #line 77 "..\..\..\MainWindow.xaml"
        internal System.Windows.FrameworkElement LeftPluginContainer;
        
        #line default
        #line hidden
        
        
        #line 96 "..\..\..\MainWindow.xaml"
        internal PRIRORA.WpfCustomControls.PriroraButton OutputTypeButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/mainwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\MainWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.OverviewWindow = ((OverviewScreen.MainWindow)(target));
            
            #line 8 "..\..\..\MainWindow.xaml"
            this.OverviewWindow.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            
            #line default
            #line hidden
            
            #line 8 "..\..\..\MainWindow.xaml"
            this.OverviewWindow.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.Window_DataContextChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.ScreenBankMainGrid = ((System.Windows.Controls.Grid)(target));
            
            #line 28 "..\..\..\MainWindow.xaml"
            this.ScreenBankMainGrid.SizeChanged += new System.Windows.SizeChangedEventHandler(this.BankControls_OnSizeChanged);
            
            #line default
            #line hidden
            return;
            case 3:
            this.SideColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 4:
            this.BanksPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 5:
            this.SampleControl = ((OverviewScreen.OverviewChannelGroupSampleControl)(target));
            return;
            case 6:
            this.LeftPluginContainer = ((System.Windows.FrameworkElement)(target));
            return;
            case 7:
            this.OutputTypeButton = ((PRIRORA.WpfCustomControls.PriroraButton)(target));
            
            #line 96 "..\..\..\MainWindow.xaml"
            this.OutputTypeButton.Click += new System.Windows.RoutedEventHandler(this.OutputTypeButton_OnClick);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 136 "..\..\..\MainWindow.xaml"
            ((PRIRORA.WpfCustomControls.TouchContextMenu)(target)).Closed += new System.Windows.RoutedEventHandler(this.ContextMenu_OnClosed);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
