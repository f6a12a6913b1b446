#pragma warning disable CS1591

namespace PRIRORA.SmallScreen.Controls {
    
    
    /// <summary>
    /// DynamicsControl
    /// </summary>
    public partial class DynamicsControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line hidden
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar ThresholdControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay ThresholdLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar RatioControl;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar AttackControl;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar ReleaseControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay EnabledLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar GateControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay RatioLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar KnobControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay AttackLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar RangeControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay ReleaseLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar MakeUpControl;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar DetectControl;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar SubTypeControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay SubTypeLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar DirectControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay RangeLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar AttackShapeControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay DirectionLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar ReleaseShapeControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay MaxReductionLabel;
        
        internal PRIRORA.BrariTor.Views.DualColorProgressBar SidechainLevelMeter;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay SidechainLevelLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar MonitorLevelControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay MonitorLevelLabel;
        
        internal System.Windows.Controls.Border DynamicsButton;
        
        internal System.Windows.Controls.Border LinkSubgroupButton;
        
        internal SSGateControl SSGateControl;
        
        internal SSCompControl SSCompControl;
        
        private bool _contentLoaded;
        
        public DynamicsControl() {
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
            System.Uri resourceLocater = new System.Uri("/SmallScreen;component/controls/dynamicscontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\DynamicsControl.xaml"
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
            this.ThresholdControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 2:
            this.ThresholdLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 3:
            this.RatioControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 4:
            this.AttackControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 5:
            this.ReleaseControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 6:
            this.EnabledLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 7:
            this.GateControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 8:
            this.RatioLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 9:
            this.KnobControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 10:
            this.AttackLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 11:
            this.RangeControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 12:
            this.ReleaseLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 13:
            this.MakeUpControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 14:
            this.DetectControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 15:
            this.SubTypeControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 16:
            this.SubTypeLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 17:
            this.DirectControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 18:
            this.RangeLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 19:
            this.AttackShapeControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 20:
            this.DirectionLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 21:
            this.ReleaseShapeControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 22:
            this.MaxReductionLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 23:
            this.SidechainLevelMeter = ((PRIRORA.BrariTor.Views.DualColorProgressBar)(target));
            return;
            case 24:
            this.SidechainLevelLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 25:
            this.MonitorLevelControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 26:
            this.MonitorLevelLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 27:
            this.DynamicsButton = ((System.Windows.Controls.Border)(target));
            return;
            case 28:
            this.LinkSubgroupButton = ((System.Windows.Controls.Border)(target));
            return;
            case 29:
            this.SSGateControl = ((PRIRORA.SmallScreen.Controls.SSGateControl)(target));
            return;
            case 30:
            this.SSCompControl = ((PRIRORA.SmallScreen.Controls.SSCompControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
