#pragma warning disable CS1591

namespace PRIRORA.SmallScreen.Controls {
    
    
    /// <summary>
    /// FaderControl
    /// </summary>
    public partial class FaderControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line hidden
        
        private PRIRORA.SmallScreen.Data.SSFaderVm m_attachedFader;
        
        internal PRIRORA.BrariTor.Views.DarkButton TrimButton;
        
        internal PRIRORA.BrariTor.Views.DarkButton OnButton;
        
        internal PRIRORA.BrariTor.Views.DarkButton MuteButton;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay Solo1Label;
        
        internal PRIRORA.BrariTor.Views.DarkButton SafeButton;
        
        internal PRIRORA.BrariTor.Views.ColorProgressBar PanControl;
        
        internal PRIRORA.BrariTor.Views.LabelDisplay PrimaryLabel;
        
        internal PRIRORA.BrariTor.Views.DarkButton PrependButton;
        
        internal System.Windows.Controls.TextBlock Solo1Text;
        
        internal PRIRORA.BrariTor.Views.DarkButton PhaseButton;
        
        internal System.Windows.Controls.TextBlock Solo2Text;
        
        internal PRIRORA.BrariTor.Views.DarkButton SidechainButton;
        
        private bool _contentLoaded;
        
        public FaderControl() {
            InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }
        
        private void AttachToFader() {
            PRIRORA.SmallScreen.Data.SSFaderVm fader = this.DataContext as PRIRORA.SmallScreen.Data.SSFaderVm;
            if (fader != null && m_attachedFader == null) {
                fader.Solo1Value.PropertyChanged += m_solo1Value_PropertyChanged;
                fader.Solo2Value.PropertyChanged += m_solo2Value_PropertyChanged;
                m_attachedFader = fader;
                m_solo1Value_PropertyChanged(this, System.EventArgs.Empty);
                m_solo2Value_PropertyChanged(this, System.EventArgs.Empty);
            }
        }
        
        private void DetachFromFader() {
            if (m_attachedFader != null) {
                m_attachedFader.Solo1Value.PropertyChanged -= m_solo1Value_PropertyChanged;
                m_attachedFader.Solo2Value.PropertyChanged -= m_solo2Value_PropertyChanged;
                m_attachedFader = null;
            }
        }
        
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
            DetachFromFader();
            AttachToFader();
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs routedEventArgs) {
            AttachToFader();
        }
        
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs routedEventArgs) {
            DetachFromFader();
        }
        
        private void m_solo1Value_PropertyChanged(object sender, System.EventArgs e) {
            PRIRORA.SmallScreen.Data.SSFaderVm fader = this.DataContext as PRIRORA.SmallScreen.Data.SSFaderVm;
            if (fader != null) {
                if (fader.Solo1Value.OutputValue is PRIRORA.NetworkTypes.PathMainSoloFeedPoint feedPoint) {
                    Solo1Text.Text = PRIRORA.DisplayUtils.SoloFeedNames.FullDisplayName(feedPoint);
                    return;
                }
                Solo1Text.Text = string.Empty;
            }
        }
        
        private void m_solo2Value_PropertyChanged(object sender, System.EventArgs e) {
            PRIRORA.SmallScreen.Data.SSFaderVm fader = this.DataContext as PRIRORA.SmallScreen.Data.SSFaderVm;
            if (fader != null) {
                if (fader.Solo2Value.OutputValue is PRIRORA.NetworkTypes.PathMainSoloFeedPoint feedPoint) {
                    Solo2Text.Text = PRIRORA.DisplayUtils.SoloFeedNames.FullDisplayName(feedPoint);
                    return;
                }
                Solo2Text.Text = string.Empty;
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
            System.Uri resourceLocater = new System.Uri("/SmallScreen;component/controls/fadercontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\FaderControl.xaml"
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
            this.TrimButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 2:
            this.OnButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 3:
            this.MuteButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 4:
            this.Solo1Label = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 5:
            this.SafeButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 6:
            this.PanControl = ((PRIRORA.BrariTor.Views.ColorProgressBar)(target));
            return;
            case 7:
            this.PrimaryLabel = ((PRIRORA.BrariTor.Views.LabelDisplay)(target));
            return;
            case 8:
            this.PrependButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 9:
            this.Solo1Text = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 10:
            this.PhaseButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            case 11:
            this.Solo2Text = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 12:
            this.SidechainButton = ((PRIRORA.BrariTor.Views.DarkButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
