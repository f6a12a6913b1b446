using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;


namespace OverviewScreen
{
    public class FunctionEventArgsEditorSerializer : UserControl, IComponentConnector
    {
        private bool contentLoaded;
        public FunctionEventArgsEditorSerializer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
                return;
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/controls/overviewmeterview.xaml", System.UriKind.Relative);
            Application.LoadComponent((object)this, resourceLocater);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [DebuggerNonUserCode()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }
    }
}
