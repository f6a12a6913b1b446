#pragma warning disable CS1591

namespace PRIRORA.SmallScreen.Controls {
    
    
    /// <summary>
    /// EQControl
    /// </summary>
    public partial class EQControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line hidden
        
        internal PRIRORA.BrariTor.CompoundControls.EqGraphControl EqGraphControl;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar HighPassControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay HighPassLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar LowPassControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay LowPassLabel;
        
        private bool _contentLoaded;
        
        public EQControl() {
            InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SmallScreen;component/controls/eqcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\EQControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.EqGraphControl = ((PRIRORA.BrariTor.CompoundControls.EqGraphControl)(target));
            return;
            case 2:
            this.HighPassControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 3:
            this.HighPassLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 4:
            this.LowPassControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 5:
            this.LowPassLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
