/*
 * WPF application class that owns one SolutionLayoutMethodTree and forwards its startup event to
 * it; this instance is also the object SolutionLayoutMethodTree locks on for its
 * initial-assignment handshake.
 */
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using System.Windows;

namespace MetersDisplay
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class TeltanexHelperMethodTree : Application
  {
    private SolutionLayoutMethodTree MetersDisplayApp { get => m_MetersDisplayApp; }
    private readonly SolutionLayoutMethodTree m_MetersDisplayApp = new SolutionLayoutMethodTree();

    public TeltanexHelperMethodTree()
    {
    }

    private void AppStartup(object sender, StartupEventArgs args)
    {
      MetersDisplayApp.AppStartup(this, sender, args);
    }
  }
}
