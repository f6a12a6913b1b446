/*
 * Defines an abstract console application base that prepares process-wide services and builds the
 * ordered list of start-up steps for the audio server. A static constructor installs a Windows
 * service-management provider as soon as the type is first used.
 * AddCommonAudioServerEntriesToInitSection appends named steps to an InitSection that a derived
 * app supplies, each step wrapping a delegate that creates an object, touches a singleton or calls
 * a static initialiser. Several steps are appended only when an Options flag is set. The step that
 * signals NetManager passes this app instance through InsertControl.
 */
namespace PRIRORA.AudioServer.Initialisation {
  using System;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;

  using PRIRORA.UtilsLib;
  using PRIRORA.TalbeVik;
  using PRIRORA.TalbeVik.Platform;

  using PRIRORA.AudioServer;
  using PRIRORA.AudioServer.Automation;
  using PRIRORA.AudioServer.CentreSectionLib;
  using PRIRORA.AudioServer.IpMidi;
  using PRIRORA.AudioServer.ProductionAutomation;
  using PRIRORA.AudioServer.Common.Utils;
  using PRIRORA.AudioServer.SystemHealth;
  using PRIRORA.AudioServer.OscControl;
  using PRIRORA.AudioServer.IO;
  using PRIRORA.AudioServer.SystemCapabilities;
  using PRIRORA.AudioServer.Common;
  using PRIRORA.AudioServer.DawControl;

  using Options;
  using PRIRORA.Severity;
  using PRIRORA.NetworkTypes;
  using PRIRORA.EventManagement;
  using PRIRORA.CmdInterp;
  using PRIRORA.ProjectLib;

  using PRIRORA.AudioEngineLib;


  using PRIRORA.RalneRen.Platform;
  using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

  using PRIRORA.IpMidi;



  using PRIRORA.SolraLor;

  using PRIRORA.ConsoleIO;

  using PRIRORA.DspIO;
  using PRIRORA.RoutingEngine;

  using PRIRORA.TempestDante;
  using PRIRORA.TempestDante.Network;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.Ownership;
  using PRIRORA.DualDomainRouting;
  using PRIRORA.Routing.Remote;
  using PRIRORA.TempestUtils;

  using PRIRORA.TempestAppInit;
  using System.ComponentModel.Design;

  using PRIRORA.UtilsLib.Platform.Composition;
  using PRIRORA.UtilsLib.Platform;


  using global::AudioServer;

  //Abstract base class for AudioServerApps
  public abstract class AudioServerApp : TempestConsoleApp {
    /// <summary>
    /// Protected because the class is abstract, and derived apps call it to run the
    /// TempestConsoleApp base constructor.
    /// </summary>
    protected AudioServerApp() : base() { }

    /// <summary>
    /// NoInlining keeps this method as its own call frame, so the JIT cannot fold
    /// EarlyStaticConstruction.ConstructThem into the calling method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void DoEarlyStaticConstruction() {
      EarlyStaticConstruction.ConstructThem();
    }

    /// <summary>
    /// Runs once, before the first access to any static member such as DoEarlyStaticConstruction
    /// and before any derived instance is built, so the Windows service manager is in place before
    /// early static construction or initialisation begins; its trace source reports at Information
    /// level and above.
    /// </summary>
    static AudioServerApp() {
      ServiceManager.SetServiceManagementProvider(new PRIRORA.UtilsLib.Platform.WindowsServiceManager(new SeverityTraceSource("WindowsServiceManager", SourceLevels.Information)));
    }

    /// <summary>
    /// Appends each step to the end of the section with AddLast, so the order of these statements
    /// is the order of the steps in the section, and a step that needs an earlier one's object or
    /// singleton must stay below it. When a flagged step's Options test fails, no element is added
    /// at all and the remaining steps keep their relative order.
    /// </summary>
    protected void AddCommonAudioServerEntriesToInitSection(InitSection initSection) {
      // Reading Instance forces the singleton to be created during this step, and the discard
      // throws away the reference.
      initSection.AddLast(base.CreateInitElement("System Capabilities"
                                                , new InitElementImpl(nameToken => { _ = Singleton<SystemCapabilitiesManager>.Instance; })
                                                )
                          );
      // The ConnectionInfo is constructed and then not stored by this step.
      initSection.AddLast(CreateInitElement("Server Settings"
                                                ,new InitElementImpl(nameToken => new global::AudioServer.ConnectionInfo())
                                                )
                          );
      initSection.AddLast(base.CreateInitElement("Map"
                                                 , new InitElementImpl(nameToken => new ProcessProvider())
                                                 )
                          );
      // Added only on a Live-family build that is neither on a console nor pretending to be one.
      // If either IsOnAConsole or PretendOnAConsole is true, the step is skipped even for the Live
      // family.
      if ((!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) && Options.IsLiveFamily) {
        initSection.AddLast(base.CreateInitElement("Ensure Correct H/w Config File"
                                                  , new InitElementImpl(nameToken => ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Singleton<SystemModel>.Instance.CurrentModel, false))
                                                  )
                            );
      }
      // The loader is created and then dropped by this step, as with the other steps that use new.
      initSection.AddLast(CreateInitElement("Path Store"
                                                 , new InitElementImpl(nameToken => new DiskLoader())
                          ));
      // The flags are OR-ed into one RalneRenInitFlags value, so RalneRenInit.Init receives all
      // five options in a single call.
      initSection.AddLast(CreateInitElement("PRIRORA Common"
                                                 , new InitElementImpl(nameToken => RalneRenInit.Init(
                                                        RalneRenInitFlags.HardwareConfigurationStoreMaster
                                                        | RalneRenInitFlags.PathNumMapViewer
                                                        | RalneRenInitFlags.ConsoleNameConfiguration
                                                        | RalneRenInitFlags.CapabilitiesViewer
                                                        | RalneRenInitFlags.SettingsViewer
                                                        )
                          )));
      // Forces creation of the MenuItemType singleton under the step name "SnapshotManager".
      initSection.AddLast(CreateInitElement("SnapshotManager"
                                                 , new InitElementImpl(nameToken => { _ = Singleton<global::AudioServer.MenuItemType>.Instance; })));
      // When SupportsDynamicAutomation is false, no automation step exists, and the step that
      // follows is Status Bar.
      if (Options.SupportsDynamicAutomation) {
        initSection.AddLast(CreateInitElement("Dynamic Automation"
                                                 , new InitElementImpl(nameToken => new AutomationSystem())));
      }
      // Initialises the status bar singleton with a display name, per-console regularity and a
      // final argument of zero.
      initSection.AddLast(CreateInitElement("Status Bar"
                                                 , new InitElementImpl(nameToken => Singleton<PRIRORA.StatusBarLib.StatusBar>.Instance.Initialise(
                                                    "AudioServer Status Bar"
                                                    , AssignerRegularity.PerConsole
                                                    , 0
                                                ))));
      initSection.AddLast(CreateInitElement("Interop"
                                                 , new InitElementImpl(nameToken => { _ = Singleton<AssistantDesigner>.Instance; })));
      // The preparation call is its own step and is placed directly before Composition.
      initSection.AddLast(CreateInitElement("General Composition Preparation"
                                                 , new InitElementImpl(nameToken => MenuItemScope.OrderResource())));
      initSection.AddLast(CreateInitElement("Composition"
                                                 , new InitElementImpl(nameToken => {
        // Runs bootstrap composition over IServerBootstrapComponent implementations and traces
        // through the shared application trace source.
        try {
          BootstrapComposition.Run<IServerBootstrapComponent>(PriroraApp.s_trace);
        } catch (Exception e) {
          // The full exception object is passed as the format argument, so the trace holds its
          // text, including the stack trace, before the failure leaves this step.
          PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "AudioServer component composition failed: {0}.", e);
          // A bare throw rethrows the same exception with its stack intact, so a composition
          // failure still fails this initialisation step instead of being swallowed after logging.
          throw;
        }
      })));
      // Signals NetManager that the initial SolraLor snapshot may load. This step comes after
      // composition, and the IO and routing diagnostics, the dual-domain allocation checkers and
      // the paths come after it.
      initSection.AddLast(CreateInitElement("Load initial SolraLor snapshot"
                                                 , new InitElementImpl(InsertControl)));
      // Starts the common IO and routing diagnostics.
      initSection.AddLast(CreateInitElement("Common Io and Routing Diagnostics"
                                                 , new InitElementImpl(nameToken => IoAndRoutingDiagnostics.Initialise())));
      initSection.AddLast(CreateInitElement("BridgeDeviceDualDomainAllocationChecker"
                                                 , new InitElementImpl(nameToken => new MenuHelper())));
      // Added only when the sound card has Dante Brooklyn, while the bridge-device checker above
      // is added unconditionally.
      if (Options.HasDanteBrooklynOnSoundCard) {
        initSection.AddLast(CreateInitElement("LdeDualDomainAllocationChecker"
                                                 , new InitElementImpl(nameToken => new NodeProvider())));
      }
      if(Options.HasQuickLoadShowfiles) { 
        initSection.AddLast(CreateInitElement("Showfile Quick Load Functions"
                                                 , new InitElementImpl(nameToken => new global::AudioServer.TextFileTree())));
      }
      if (Options.HasProductionAutomation) {
        initSection.AddLast(CreateInitElement("Production Automation"
                                                 , new InitElementImpl(nameToken => new ProdAutoSystem())));
      }
      // Creates the IP MIDI ports through the manager singleton, and the new inhibitor instance is
      // handed to that call.
      if (Options.UsesIpMidi) {
        initSection.AddLast(CreateInitElement("IP MIDI"
                                                 , new InitElementImpl(nameToken => Singleton<IpMidiManager>.Instance.CreateIpMidiPorts(new IpMidiPortModeInhibitor()))));
      }
      if (Options.HasDawControl) {
        initSection.AddLast(CreateInitElement("DAW Control"
                                                 , new InitElementImpl(nameToken => new ServerTable())));
      }
      // Centre-section creation is placed before Paths, and its completion step comes after Paths.
      initSection.AddLast(CreateInitElement("Centre Section"
                                                 , new InitElementImpl(nameToken => TempestCentreSection.CreateCentreSection())));
      // Path creation receives this app's InitTimer, so it works with the same timer as the rest
      // of initialisation.
      initSection.AddLast(CreateInitElement("Paths"
                                                 , new InitElementImpl(nameToken => new PathInitialisation().CreatePaths(this.InitTimer))));
      // Finishes centre-section set-up after the paths from the previous step have been created.
      initSection.AddLast(CreateInitElement("Post Path Centre Section"
                                                 , new InitElementImpl(nameToken => TempestCentreSection.CompletePostPathInit())));
      initSection.AddLast(CreateInitElement("Effects Rack"
                                                 , new InitElementImpl(nameToken => { _ = Singleton<global::AudioServer.WindowCollection>.Instance; })));
      if (Options.HasSignalSwitchers) {
        initSection.AddLast(CreateInitElement("Signal Switcher Assignments"
                                                 , new InitElementImpl(nameToken => global::AudioServer.EmulatorService.SearchVector())));
      }
      initSection.AddLast(CreateInitElement("Fader Group Manager"
                                                 , new InitElementImpl(nameToken => { _ = Singleton<global::AudioServer.ConditionStack>.Instance; })));
      if (Options.HasFunctionQuickLinks) {
        initSection.AddLast(CreateInitElement("Quick Links"
                                                 , new InitElementImpl(nameToken => { _ = Singleton<ConditionStream>.Instance; })));
      }
      initSection.AddLast(CreateInitElement("Telnet Access Function"
                                                 , new InitElementImpl(nameToken => { _ = Singleton<TelnetAccessFunction>.Instance; })));
      // Registers the AudioServer.IO ConfiguredOwnershipProvider with the TempestDante
      // ConfiguredOwnershipProvider instance; the two types share a name, so both are fully
      // qualified.
      initSection.AddLast(CreateInitElement("Init Ownership Configuration"
                                            , new InitElementImpl(nameToken => PRIRORA.TempestDante.Ownership.ConfiguredOwnershipProvider.Instance.RegisterProvider(new PRIRORA.AudioServer.IO.ConfiguredOwnershipProvider()))));
      if (Options.SupportsOscControl) {
        initSection.AddLast(CreateInitElement("Init OSC Control"
                                                 , new InitElementImpl(nameToken => OscInitialisation.Initialise())));
      }
      // The health data source is created near the end of the list, after paths and the optional
      // OSC step.
      initSection.AddLast(CreateInitElement("AudioServerHealthSource"
                                                 , new InitElementImpl(nameToken => new HealthDataSource())));
      initSection.AddLast(CreateInitElement("RoutingLockdownProjectStateMonitor"
                                                 , new InitElementImpl(nameToken => new ServerEditor())));
    }

    /// <summary>
    /// Converted to an InitElementImpl as a method group; it ignores its parameter and tells
    /// NetManager, passing this app, that the initial SolraLor snapshot may load.
    /// </summary>
    private void InsertControl(InitParameters nameToken) {
      NetManager.Instance.SignalReadyToLoadInitialSolraLorSnapshot(this);
    }
  }
}
