#pragma warning disable 1591

using System.Windows.Media;

namespace GUIFramework.Assigner.Meters {
    
    
    /// <summary>
    /// OverviewCompressorMeterBar
    /// </summary>
    internal partial class OverviewCompressorMeterBar : PRIRORA.GUIFramework.Assigner.Meters.CompressorMeterBar, System.Windows.Markup.IComponentConnector {
        
        
        #line 12 "..\..\OverviewCompressorMeterBar.xaml"
        internal GUIFramework.Assigner.Meters.OverviewCompressorMeterBar MeterControlName;
        
        #line default
        #line hidden
        
        
        #line 13 "..\..\OverviewCompressorMeterBar.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 15 "..\..\OverviewCompressorMeterBar.xaml"
        internal System.Windows.Controls.Border ProgressBar;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        public OverviewCompressorMeterBar()
        {
            this.InitializeComponent();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/GUIFramework.Assigner.Meters;component/overviewcompressormeterbar.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\OverviewCompressorMeterBar.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocator);
            
            #line default
            #line hidden
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MeterControlName = ((GUIFramework.Assigner.Meters.OverviewCompressorMeterBar)(target));
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.ProgressBar = ((System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
