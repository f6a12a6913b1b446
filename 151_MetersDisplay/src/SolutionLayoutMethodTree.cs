/*
 * Configures the WPF application on top of PriroraWpfApp by adding init parameters and named init
 * elements to four init sections. The elements set up screen configuration, multi-touch, meter
 * data reception, the layer manager and meter settings, then create and load the data root and
 * build the function and control groups. Later elements bind the data root to the window through
 * the dispatcher and create the window. Initial assignments run once both the window's first
 * render and the group build have happened, in whichever order they occur, using two flags guarded
 * by a lock on the Application object. ShowAppWindow does not show the window itself but calls
 * Increase, which arms the FPLoaded trigger.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.ViewModel.Presentation;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.StatusBar.ControlData;
using PRIRORA.MultiTouchDrivers;
using System.Windows;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.AttachedCommandBehavior.Presentation;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UIFramework.Localization;
using PRIRORA.NetworkUtils.Platform;

namespace MetersDisplay
{
  /// <summary>
  /// This class implementing the WPF App (LiveMeters Display), inheriting from the PriroraWpfApp.
  /// Implementing the abstract class`s methods and require individually the base methods.
  /// The class members initialized as well and has an AppStartup method as well.
  /// </summary>
  internal sealed class SolutionLayoutMethodTree : PriroraWpfApp
  {
    private ToolboxOptionsMethodTree m_DataRoot;
    /// <summary>
    /// Static so that the event handlers and queued actions reach the window made by
    /// CreateAppWindow; it is null until that element runs.
    /// </summary>
    private static MemoryStackMethodTree m_MetersDisplayWindow;
    /// <summary>
    /// This flag and m_AssignerGroupsBuilt are read and written only under the lock on the
    /// Application instance.
    /// </summary>
    private bool m_MainWindowContentRendered;
    private bool m_AssignerGroupsBuilt;

    static SolutionLayoutMethodTree()
    {
      // The static constructor runs before the class is first used, so the 10 ms meter update
      // interval is in place before any init element runs.
      MeterSettings.MeterUpdateMs = 10;
    }

    public SolutionLayoutMethodTree()
    {
    }

    private ToolboxOptionsMethodTree DataRoot
    {
      get => m_DataRoot;
      set => m_DataRoot = value;
    }

    protected override void ConfigureInitParameters()
    {
      base.ConfigureInitParameters();
      InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
      InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2326);
      InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
      // for network assigner.
      InitParameters.AddParameter(
        "DetectNetworkAdapters.DetectionScope", DetectionScope.System);
      InitParameters.AddParameter(
        "StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveMetersDisplay);
      InitParameters.AddParameter(
        "RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
      InitParameters.AddParameter(
        "RegisterWithSystemStartSequencer.HasGui", true);
      // 350 MiB is 367,001,600 bytes and 300 MiB is 314,572,800 bytes; the normal level is 0.85 of
      // the high one, 267,386,880 bytes, which the long cast keeps exact because the product has
      // no fraction.
      long maximumMemoryUse = 350L * 1024L * 1024L; // Max out at 350MB.
      long highMemoryUse = 300L * 1024L * 1024L;
      long normalMemoryUse = (long)(highMemoryUse * 0.85);
      InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
      InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
      InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
      InitParameters.AddParameter(
        "InitRalneRen.RalneRenInitFlags",
        RalneRenInitFlags.LoadVcr |
        RalneRenInitFlags.AlwaysReportMissingVcrErrors |
        RalneRenInitFlags.AlwaysProceedWithLoadingWithVcrErrors |
        RalneRenInitFlags.AlwaysShowLoadingWithVcrErrors);
    }

    protected override void ConfigureInitOrder()
    {
      // The base configuration runs first, and the calls below then append this application's
      // elements to four sections.
      base.ConfigureInitOrder();
      ConfigureWpfAppBeginInitSection();
      ConfigureWpfAppNonDispatcherBeginInitSection();
      ConfigureWpfAppNonDispatcherMiddleInitSection();
      ConfigureWpfAppDispatcherMainInitSection();
    }

    protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
    {
      // This assumes that the FPGroup component type is NetworkComponentType.FpGroup.
      NetworkConnectionManager.Instance.SetEndpointMaster(
                                                    NetworkComponentType.LiveMeters,
                                                    NetworkComponentType.FpGroup);

      // Support multi-surfaces.
      NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.FpGroup);
      AssignerControlViewModel.SetSurfaceIdProvider(SurfaceIdProvider.Instance); 
    }

    protected override PRIRORA.AssignerLib.Assigner CreateAssigner(InitParameters parameters)
    {
      return new AssistantOptionsMethodTree();
    }

    private void ConfigureWpfAppBeginInitSection()
    {
      InitSection section = GetWpfAppBeginInitSection();
      // The ScreenConfiguration instance is discarded; only its constructor's effects are kept.
      section.AddLast(CreateInitElement("ScreenConfiguration",
                                        loading => { new ScreenConfiguration(null); }));
    }
    
    private void ConfigureWpfAppNonDispatcherBeginInitSection()
    {
      InitSection section = GetWpfAppNonDispatcherBeginInitSection();
      section.AddLast(CreateInitElement("Multi-Touch Handler",
                                         loading => { new MultiTouchHandler(false); }));
      section.AddLast(CreateInitElement("Meter Data Receiver",
                                        loading => { Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ProducerConsumer); }));
      // Progress reporters at 20, 40 and 80 sit between elements to mark how far initialization
      // has got.
      section.AddLast(CreateInitProgressReporter(20));
      section.AddLast(CreateInitElement("Layer Manager",
                                        loading => { LayerManager.Flags = LayerManagerFlags.Floats | LayerManagerFlags.Preserve10BitColor;
                                                     Singleton<LayerManager>.Instance.EnsureCreation();
                                                   }));
      section.AddLast(CreateInitElement("Meter Settings Controls",
                                        loading => { Singleton<MeterSettings>.Instance.CreateAssignerControls();}));
      // These three must stay in order: CreateViewModel assigns DataRoot, LoadViewModel calls Load
      // on it, and LoadView ends by calling AssignerGroupsOnBuilt, which can use DataRoot.
      section.AddLast(CreateInitElement("Build Data Root", CreateViewModel));
      section.AddLast(CreateInitElement("Load Data Root", LoadViewModel));
      section.AddLast(CreateInitElement("Function and Control Groups", LoadView));
      section.AddLast(CreateInitProgressReporter(40));
    }
    
    private void ConfigureWpfAppNonDispatcherMiddleInitSection()
    {
      InitSection section = GetWpfAppNonDispatcherMiddleInitSection();
      section.AddLast(CreateInitProgressReporter(80));
      // UpdateModel dereferences both DataRoot and m_MetersDisplayWindow, so the queued binding
      // depends on both having been created before the dispatcher runs it.
      section.AddLast(CreateInitElement("Set DataContext", BindViewModelToWindow));
    }
    
    private void ConfigureWpfAppDispatcherMainInitSection()
    {
      InitSection section = GetWpfAppDispatcherMainInitSection();
      section.AddLast(CreateInitElement("Create MetersDisplay Window", CreateAppWindow));
    }

    protected override void ShowAppWindow(InitParameters parameters)
    {
      // Only subscribes to FPLoaded; the window actually appears when that value turns true.
      m_MetersDisplayWindow.Increase();
    }

    private bool MainWindowContentRendered
    {
      get => m_MainWindowContentRendered;
      set => m_MainWindowContentRendered = value;
    }

    private bool AssignerGroupsBuilt
    {
      get => m_AssignerGroupsBuilt;
      set => m_AssignerGroupsBuilt = value;
    }

    private void MainWindowOnContentRendered(object sender, EventArgs eventArgs)
    {
      // Application.Current is used as the lock object; if it is not a TeltanexHelperMethodTree
      // nothing happens, and the handler stays subscribed.
      TeltanexHelperMethodTree app = Application.Current as TeltanexHelperMethodTree;
      
      if (app != null)
      {
        // Unsubscribing makes this handler act on at most one render.
        m_MetersDisplayWindow.ContentRendered -= MainWindowOnContentRendered;
        bool assignerGroupsBuilt;
        // Setting one flag and reading the other under the same lock means only the later of the
        // two events sees both true. Example: if the groups are built first, AssignerGroupsOnBuilt
        // reads false and skips; the later render reads true and runs the assignments. The
        // assignments themselves run outside the lock.
        lock (app)
        {
          MainWindowContentRendered = true;
          assignerGroupsBuilt = AssignerGroupsBuilt;
        }
        if (assignerGroupsBuilt)
        {
          DataRoot.PerformTreeAction<IMakesInitialAssignments>(assignmentClass => assignmentClass.MakeInitialAssignments());
        }
      }
    }

    /// <summary>
    /// Counterpart of MainWindowOnContentRendered for the group-build side of the same handshake.
    /// </summary>
    private void AssignerGroupsOnBuilt()
    {
      TeltanexHelperMethodTree app = Application.Current as TeltanexHelperMethodTree;
      if (app != null)
      {
        bool mainWindowContentRendered;
        lock (app)
        {
          AssignerGroupsBuilt = true;
          mainWindowContentRendered = MainWindowContentRendered;
        }
        if (mainWindowContentRendered)
        {
          DataRoot.PerformTreeAction<IMakesInitialAssignments>(assignmentClass => assignmentClass.MakeInitialAssignments());
        }
      }
    }

    private void CreateViewModel(InitParameters parameters)
    {
      DataRoot = new ToolboxOptionsMethodTree();
    }

    private void LoadViewModel(InitParameters parameters)
    {
      DataRoot.Load();
    }

    private void LoadView(InitParameters parameters)
    {
      NetworkEventArgsMethodTree.PublishLine();
      AssignerGroupsOnBuilt();
    }

    private void BindViewModelToWindow(InitParameters parameters)
    {
      // Queued with BeginInvoke so the init thread does not wait for the UI thread; the empty
      // array supplies no arguments.
      base.App.Dispatcher.BeginInvoke(new Action(this.UpdateModel), new object[0]);
    }

    private void UpdateModel()
    {
      m_MetersDisplayWindow.DataContext = DataRoot;
    }

    private void CreateAppWindow(InitParameters parameters)
    {
      // The new window becomes the application's MainWindow, and ContentRendered is subscribed at
      // once so the first render is not missed.
      base.App.MainWindow = (Window)(m_MetersDisplayWindow = new MemoryStackMethodTree());
      m_MetersDisplayWindow.ContentRendered += MainWindowOnContentRendered;
    }
  }
}
