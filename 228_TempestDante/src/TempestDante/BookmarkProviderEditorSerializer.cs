using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;
using DanteAPI = PRIRORA.DanteDotNet.DanteAPI;
using SolteRen;
using NicsSelectionInitialiser = PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser;
using PRIRORA.Severity;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante
{
  /// <summary>
  /// Starts the Dante environment when this component is loaded.
  /// </summary>
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class BookmarkProviderEditorSerializer : IServerBootstrapComponent
  {
    private readonly TempestDanteEnvironment environment;
    private bool environmentStarted;
    private readonly object startLock = new object();

    // Constructor
    [ImportingConstructor]
    private BookmarkProviderEditorSerializer([Import] TempestDanteEnvironment environment)
    {
      this.TraceConstruction();

      this.environment = environment;

      // Set "ephemeral" network interface and get it's IP address.
      NicsSelectionInitialiser.Instance.ConfigureNetworkInterfaces();

      // Subscribe to and Start Dante Environment;
      DanteAPI.ConfiguredInterfacesChanged += this.OnConfiguredInterfacesChanged;
      // The handler is attached before the first attempt, so an interface change during startup
      // still triggers a retry.
      this.TryStartEnvironment();
    }

    private static readonly SeverityTraceSource Log =
      new SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information);
    public void TraceConstruction() => this.TraceConstructionExtension();

    private void TryStartEnvironment()
    {
      // Interface-change events can arrive while the constructor is still starting the
      // environment, so the check and the start run under one lock.
      lock (this.startLock)
      {
        // If Dante Core library isn't configured yet, Dante Broadcast, Service Discovery and DVS will not work.
        if (NicsSelectionInitialiser.Instance.IsStillWaitingForSpecification())
        {
          Log.TraceInformation("Still waiting for NIC specification, so cannot start Dante environment.");
          return;
        }

        // The environment is started even when the NICs will not configure; only publishing the
        // connection is skipped in that case.
        this.StartEnvironment();

        // Don't start browsing on NICs that are disabled/down etc. etc. because it is not possible to do so.
        if (NicsSelectionInitialiser.Instance.WillNotConfigure())
        {
          Log.TraceInformation("NICs will not configure, so not starting browsing.");
          return;
        }

        this.environment.PublishConnection();
      }
    }

    // Stop the Dante environment
    private void StopEnvironment()
    {
      this.environment.CheckWindow();
      this.CloseEnvironment();
    }

    // Start the Dante environment once
    private void StartEnvironment()
    {
      // Repeated interface-change events would otherwise run the start steps again on an
      // environment that is already running.
      if (this.environmentStarted)
      {
        return;
      }

      // The flag is set before the start steps, so if one of them throws, later attempts will not
      // retry the start.
      this.environmentStarted = true;

      this.environment.OrderTreeNode();
      this.environment.LoadAssistant();
      this.environment.QuoteResource();
      this.environment.AttachSolution();
    }

    // Close the Dante environment.
    private void CloseEnvironment()
    {
      this.environment.CloseActivator();
      this.environment.CloseRegistry();
      this.environment.QuoteTreeNode();
      this.environment.AllocateEditor();

      // Clearing the flag after the close steps lets a later TryStartEnvironment start the
      // environment again.
      this.environmentStarted = false;
    }

    // If the Configured Network Interfaces in the Dante Core library change, attempt to start the environment again
    private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
    {
      this.TryStartEnvironment();
    }
  }
}
