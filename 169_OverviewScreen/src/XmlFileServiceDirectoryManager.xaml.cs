#region Using Directives

using System.Windows;


#endregion
namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class XmlFileServiceDirectoryManager : Application
    {
        #region Private Fields

        readonly SymbolSettingsDirectoryManager overviewScreenApp = new SymbolSettingsDirectoryManager();
        #endregion
        private bool contentLoaded;

        #region Constructor

        public XmlFileServiceDirectoryManager()
        {
        }

        #endregion
        #region Properties

        private SymbolSettingsDirectoryManager OverviewScreenApp
        {
            get { return overviewScreenApp; }
        }

        #endregion
        #region Event Handlers

        void AppStartup(object sender, StartupEventArgs args)
        {
            OverviewScreenApp.AppStartup(this, sender, args);
        }

        #endregion
        #region Auto-generated Code

        #region ConnectToolbox

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        // HACK - make non-private
        public void ConnectToolbox()
        {
            if (contentLoaded)
                return;

            this.contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.AppStartup);
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        #endregion
        #region Main
        /// <summary>
        ///     Application Entry Point.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        // HACK made non-private so that App may launch from other entry points
        public static void SortStore()
        {
            XmlFileServiceDirectoryManager app = new XmlFileServiceDirectoryManager();
            app.ConnectToolbox();
            app.Run();
        }


        #endregion
        #endregion
    }
}
