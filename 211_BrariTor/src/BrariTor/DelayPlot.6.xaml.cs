namespace BrariTor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for DelayPlot.xaml.
    /// </summary>
    internal class DelayPlot : UserControl, System.Windows.Markup.IComponentConnector
    {
        // XAML Controls
        internal Polyline plotLine;
        private bool contentLoaded;

        public DelayPlot()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            this.plotLine.Points.Clear();
            this.plotLine.Points.Add(new Point(1, ActualHeight));
            this.plotLine.Points.Add(new Point(1, 1));
            this.plotLine.Points.Add(new Point(ActualWidth, 1));
            this.plotLine.Points.Add(new Point(ActualWidth, ActualHeight));
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/delayplot.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\HelperUserControls\DelayPlot.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
            this.plotLine = ((System.Windows.Shapes.Polyline)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
