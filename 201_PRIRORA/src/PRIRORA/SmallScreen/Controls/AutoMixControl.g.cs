#pragma warning disable CS1591

namespace PRIRORA.SmallScreen.Controls {
    
    
    /// <summary>
    /// AutoMixControl
    /// </summary>
    public partial class AutoMixControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line hidden
        
        internal System.Windows.Controls.Border DynamicsButton;
        
        internal System.Windows.Controls.Grid ButtonRowGrid;
        
        internal PRIRORA.BrariTor.Views.DarkButton OnButton;
        
        internal PRIRORA.BrariTor.Views.DarkButton SafeButton;
        
        internal PRIRORA.BrariTor.Views.DarkButton SoloButton;
        
        internal PRIRORA.BrariTor.Views.DarkButton TrimButton;
        
        internal PRIRORA.BrariTor.Views.DarkButton PhaseButton;
        
        internal PRIRORA.BrariTor.Views.DarkButton PrimaryLabel;
        
        internal PRIRORA.BrariTor.Views.DualColorProgressBar GainMeter;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay AutoGainButton;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar PanControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay PanLabel;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar WidthControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay WidthLabel;
        
        private bool _contentLoaded;
        
        public AutoMixControl() {
            InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;
        }
        
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            PRIRORA.SmallScreen.Data.SSAutoMixVm autoMix = this.DataContext as PRIRORA.SmallScreen.Data.SSAutoMixVm;
            if (autoMix != null) {
                ButtonRowGrid.Visibility = System.Windows.Visibility.Visible;
                SoloButton.Visibility = System.Windows.Visibility.Visible;
                TrimButton.Visibility = System.Windows.Visibility.Visible;
                PhaseButton.Visibility = System.Windows.Visibility.Visible;
                PrimaryLabel.Visibility = System.Windows.Visibility.Visible;
                if (autoMix.NumChans == 4) {
                    DynamicsButton.IsEnabled = false;
                    DynamicsButton.SetValue(System.Windows.Controls.Grid.RowSpanProperty, 2);
                    ButtonRowGrid.Visibility = System.Windows.Visibility.Hidden;
                } else {
                    DynamicsButton.IsEnabled = true;
                    DynamicsButton.ClearValue(System.Windows.Controls.Grid.RowSpanProperty);
                }
                if (autoMix.NumChans == 8) {
                    SoloButton.Visibility = System.Windows.Visibility.Hidden;
                    TrimButton.Visibility = System.Windows.Visibility.Hidden;
                    PhaseButton.Visibility = System.Windows.Visibility.Hidden;
                    PrimaryLabel.Visibility = System.Windows.Visibility.Hidden;
                }
                if (autoMix.NumChans == 12) {
                    TrimButton.Visibility = System.Windows.Visibility.Hidden;
                    PhaseButton.Visibility = System.Windows.Visibility.Hidden;
                    PrimaryLabel.Visibility = System.Windows.Visibility.Hidden;
                }
                if (autoMix.NumChans == 16) {
                    PhaseButton.Visibility = System.Windows.Visibility.Hidden;
                    PrimaryLabel.Visibility = System.Windows.Visibility.Hidden;
                }
            }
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
            System.Uri resourceLocater = new System.Uri("/SmallScreen;component/controls/fx/automix/automixcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Controls\FX\AutoMix\AutoMixControl.xaml"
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
            this.DynamicsButton = ((System.Windows.Controls.Border)(target));
            return;
            case 2:
            this.ButtonRowGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.OnButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 4:
            this.SafeButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 5:
            this.SoloButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 6:
            this.TrimButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 7:
            this.PhaseButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 8:
            this.PrimaryLabel = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 9:
            this.GainMeter = ((PRIRORA.BrariTor.Views.DualColorProgressBar)(target));
            return;
            case 10:
            this.AutoGainButton = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 11:
            this.PanControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 12:
            this.PanLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 13:
            this.WidthControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 14:
            this.WidthLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
