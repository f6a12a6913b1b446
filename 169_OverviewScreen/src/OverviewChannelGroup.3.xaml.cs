using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
    public class XmlFileInfoDatabaseEditor : UserControl, ISelectionBank, System.Windows.Markup.IComponentConnector
    {
        internal XmlFileInfoDatabaseEditor overviewChannelGroup;
        internal System.Windows.Controls.Primitives.UniformGrid stripsGrid;
        private bool _contentLoaded;

        public XmlFileInfoDatabaseEditor()
        {
            InitializeComponent();
        }

        #region ISelectionBank

        IEnumerable<ISelectionStrip> ISelectionBank.Strips => stripsGrid.Children.OfType<ISelectionStrip>();

        #endregion ISelectionBank

        #region Auto-Generated

        /// <summary>
        ///     InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            var resourceLocater = new System.Uri("/OverviewScreen;component/controls/overviewchannelgroup.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        ///     InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    overviewChannelGroup = (OverviewScreen.XmlFileInfoDatabaseEditor)(target);
                    return;
                case 2:
                    stripsGrid = (System.Windows.Controls.Primitives.UniformGrid)(target);
                    return;
            }
            this._contentLoaded = true;
        }

        #endregion Auto-Generated
    }
}
