#pragma warning disable CS1591

namespace PRIRORA.SmallScreen.Controls {
    
    
    /// <summary>
    /// EQBandControl
    /// </summary>
    public partial class EQBandControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line hidden
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar FrequencyControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay FrequencyLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar GainControl;
        
        internal PRIRORA.WpfCustomControls.PriroraButton EnabledButton;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay EnabledLabel;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay Label;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar QControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay QLabel;
        
        private bool _contentLoaded;
        
        public EQBandControl() {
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
            System.Uri resourceLocater = new System.Uri("/SmallScreen;component/controls/eqbandcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\EQBandControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.FrequencyControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 2:
            this.FrequencyLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 3:
            this.GainControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 4:
            this.EnabledButton = ((PRIRORA.WpfCustomControls.PriroraButton)(target));
            return;
            case 5:
            this.EnabledLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 6:
            this.Label = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 7:
            this.QControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 8:
            this.QLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
