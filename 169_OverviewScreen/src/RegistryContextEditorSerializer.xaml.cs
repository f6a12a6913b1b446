using System;
using System.CodeDom.Compiler;

namespace OverviewScreen
{

    public class RegistryContextEditorSerializer : System.Windows.Application
    {

        private bool cancelAvailable;

        private readonly PaneFactoryEditorSerializer _appInit = new PaneFactoryEditorSerializer();
        
        private PaneFactoryEditorSerializer OverviewScreenApp
        {

            get
            {
                return _appInit;
            }

        }

        private void AppStartup(object sender, System.Windows.StartupEventArgs args)
        {
            OverviewScreenApp.AppStartup(this, sender, args);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void PublishSelection()
        {
            if (cancelAvailable)
            {
                return;
            }
            cancelAvailable = true;
            Startup += AppStartup;
            System.Uri resourceLocater = new System.Uri("/OverviewScreen;component/app.xaml", System.UriKind.Relative);
            LoadComponent(this, resourceLocater);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
        public static void UncheckStream()
        {
            RegistryContextEditorSerializer app = new RegistryContextEditorSerializer();
            app.PublishSelection();
            app.Run();
        }
        
    }

}
