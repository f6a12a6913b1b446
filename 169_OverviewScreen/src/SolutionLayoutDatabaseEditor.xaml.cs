using System;
using System.Windows;

namespace OverviewScreen
{
    public class SolutionLayoutDatabaseEditor : Application
    {
        #region Interface

        private readonly ActivityScopeDatabaseEditor overviewScreenApp = new ActivityScopeDatabaseEditor();
        private bool _contentLoaded;

        public SolutionLayoutDatabaseEditor()
        {
        }

        private ActivityScopeDatabaseEditor OverviewScreenApp
        {
            get { return overviewScreenApp; }
        }

        private void AppStartup(object sender, StartupEventArgs args)
        {
            OverviewScreenApp.AppStartup(this, sender, args);
        }

        #endregion Interface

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
            Startup += AppStartup;
            var resourceLocater = new Uri("/OverviewScreen;component/app.xaml", System.UriKind.Relative);
            LoadComponent(this, resourceLocater);
        }

        /// <summary>
        ///     Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            SolutionLayoutDatabaseEditor app = new SolutionLayoutDatabaseEditor();
            app.InitializeComponent();
            app.Run();
        }
        #endregion Auto-Generated
    }
}
