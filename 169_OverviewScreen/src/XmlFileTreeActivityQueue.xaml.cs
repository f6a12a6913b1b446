using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;

namespace OverviewScreen
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public class XmlFileTreeActivityQueue : Application
  {
    private bool contentLoaded;
    private readonly LineTableActivityQueue overviewScreenApp = new LineTableActivityQueue();

    private LineTableActivityQueue OverviewScreenApp
    {
      get
      {
        return this.overviewScreenApp;
      }
    }

    private void AppStartup(object sender, StartupEventArgs args)
    {
      this.OverviewScreenApp.AppStartup((Application) this, sender, args);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    public void InitializeComponent()
    {
      if (this.contentLoaded)
        return;
      this.contentLoaded = true;
      this.Startup += new StartupEventHandler(this.AppStartup);
      Application.LoadComponent((object) this, new Uri("/OverviewScreen;component/app.xaml", UriKind.Relative));
    }

    [STAThread]
    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    public static void Main()
    {
      XmlFileTreeActivityQueue selectionsScreenApp = new XmlFileTreeActivityQueue();
      selectionsScreenApp.InitializeComponent();
      selectionsScreenApp.Run();
    }
  }
}
