namespace RehearseMode {
  using System;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;
  using Utils;

  /// <summary>
  /// The main functionality of the rehearse mode plugin.
  /// </summary>
  internal sealed class OptionsAttributeAspectToken {
    /// <summary>
    /// Watches the maps, and reports their changes.
    /// </summary>
    private readonly TextFileTableAspectToken mapWatcher;

    /// <summary>
    /// Cache of all data needed for connection calculations.
    /// </summary>
    private WindowAttributeAspectToken configuration;

    /// <summary>
    /// Requests various services from the framework: Display connection, addresses of local recorders, recorder/slot
    /// registration/attachment/detachment events.
    /// </summary>
    private readonly ControlAspectToken framework;

    /// <summary>
    /// Services built on the framework, rebuilt on each deconfiguration.
    /// </summary>
    private readonly DeploymentStreamAspectToken frameworkServices;

    /// <summary>
    /// Synchronization object to lock down cache and request evaluation into a critical section.
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    /// Synchronization object that keeps one deconfigure/configure sequence from interleaving with another.
    /// </summary>
    private readonly object reconfigureRoot = new object();

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="framework">
    /// The framework services.
    /// </param>
    internal OptionsAttributeAspectToken(ControlAspectToken framework) {
      // Services are built once here so that the first Configure below finds them ready;
      // Deconfigure calls BatchBuildTemplate on them again before each new configuration.
      this.framework = framework;
      frameworkServices = new DeploymentStreamAspectToken(framework);
      frameworkServices.BatchBuildTemplate();
      mapWatcher = new TextFileTableAspectToken(framework.SortPlugin);
      mapWatcher.uriHandle += OnMapsChanged;
      var domainWatcher = new StubSettingsAspectToken(framework.SortPlugin);
      domainWatcher.sessionCache += OnDomainRegistrationChanged;
      GroupDesignerAspectToken.activeFont += OnRecorderAttached;
      GroupDesignerAspectToken.sessionCache += OnRecorderDetached;
      GroupDesignerAspectToken.uriHandle += OnRecorderOrderChanged;
      // Configure runs last, after every handler is subscribed, so a map, registration or recorder
      // change that follows is not missed. An exception from it propagates out of this
      // constructor.
      Configure();
    }

    /// <summary>
    /// Gets the watcher of the maps.
    /// </summary>
    public TextFileTableAspectToken UncheckAction {
      get { return mapWatcher; }
    }

    /// <summary>
    /// This plugins configuration. Content is undefined when plugin is not running in rehearse mode.
    /// </summary>
    public WindowAttributeAspectToken Configuration {
      get { return configuration; }

      private set { configuration = value; }
    }

    /// <summary>
    /// Handles changes of the maps by reconfiguring.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="eventArgs">
    /// The event data.
    /// </param>
    private void OnMapsChanged(object sender, AssistantProviderAspectToken eventArgs) {
      if (EmulatorListAspectToken.activeFont.Switch.ShouldTrace(TraceEventType.Information)) {
        EmulatorListAspectToken.activeFont.TraceEvent(
            TraceEventType.Information,
            0,
            "Handling changed maps of {0}.",
            new object[] { Utils.ClientAspectToken.ReduceSelection<AssignerRegularity>(eventArgs.AttachFile, false) });
      }

      // Any map change rebuilds the whole configuration; no attempt is made to patch only the
      // affected slots.
      Reconfigure();
    }

    /// <summary>
    /// Handles registration changes of domain.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="eventArgs">
    /// The event data.
    /// </param>
    private void OnDomainRegistrationChanged(object sender, DeploymentCollectionAspectToken eventArgs) {
      if (eventArgs == null) {
        throw new ArgumentException("Null args provided to handler", "eventArgs");
      }

      EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "Handling domain registration changes.");

      // Only slot-level addresses (QualifiedTo at or above Officer) can affect rehearsal slots.
      // Each one is reduced to its host and sub-host plus slot index so it can be compared with
      // the configured pairs.
      CommandTreeAspectToken[] sourcePairs = eventArgs.AttachFile.Where(IsSlotAddress).Select(ToSourcePair).ToArray();

      // A registration change that touches no slot address leaves the configuration untouched.
      if (sourcePairs.Length == 0) {
        return;
      }

      // Find if any properties changed.
      bool changed;
      lock (syncRoot) {
        // Duplicates are removed before the check, so two addresses that reduce to the same pair
        // are tested once. The lock keeps Configuration from being swapped by Configure during the
        // check.
        changed = sourcePairs.Distinct().Any(Configuration.ExitXmlFile.AttachFile);
      }

      // Reconfigure runs outside the lock because Configure and Deconfigure take syncRoot
      // themselves.
      if (changed) {
        Reconfigure();
      }
    }

    /// <summary>
    /// Handles attachment of a recorder.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="eventArgs">
    /// The event data.
    /// </param>
    private void OnRecorderAttached(object sender, PackageQueueAspectToken eventArgs) {
      try {
        ConfigSerializerAspectToken recorder = eventArgs.AttachFile;
        EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" attached.", new object[] { recorder });
        // The rehearse mode handler is attached for every recorder, whatever its state, so later
        // mode changes are always seen.
        recorder.previousHandler += OnRehearseModeChanged;
        // A recorder in NotRecording state is not expected to change which slots are live, so the
        // full rebuild is skipped for it.
        if (recorder.SaveStub != Status.NotRecording) {
          Reconfigure();
        }
      } catch (Exception e) {
        EmulatorListAspectToken.activeFont.TraceEvent(
            TraceEventType.Error, 0, "Error handling attachment of recorder: {0}.", new object[] { e.Message });
      }
    }

    /// <summary>
    /// Handles detachment of a recorder.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="eventArgs">
    /// The event data.
    /// </param>
    private void OnRecorderDetached(object sender, PackageQueueAspectToken eventArgs) {
      try {
        ConfigSerializerAspectToken recorder = eventArgs.AttachFile;
        EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" detached.", new object[] { recorder });
        // Detaching unsubscribes before reconfiguring, so a late mode change from this recorder
        // cannot reach UpdateSlots.
        recorder.previousHandler -= OnRehearseModeChanged;
        if (recorder.SaveStub != Status.NotRecording) {
          Reconfigure();
        }
      } catch (Exception e) {
        EmulatorListAspectToken.activeFont.TraceEvent(
            TraceEventType.Error, 0, "Error handling detachment of recorder: {0}.", new object[] { e.Message });
      }
    }

    /// <summary>
    /// Handles recorder order changes.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="eventArgs">
    /// The event data.
    /// </param>
    private void OnRecorderOrderChanged(object sender, EventArgs eventArgs) {
      try {
        EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "Recorder order changed.");
        Reconfigure();
      } catch (Exception e) {
        EmulatorListAspectToken.activeFont.TraceEvent(
            TraceEventType.Error, 0, "Error handling recorder order change: {0}.", new object[] { e.Message });
      }
    }

    /// <summary>
    /// Handles rehearse mode change of a recorder.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="eventArgs">
    /// The event data.
    /// </param>
    private void OnRehearseModeChanged(object sender, BoolValueEventArgs eventArgs) {
      try {
        EmulatorListAspectToken.activeFont.TraceEvent(
            TraceEventType.Information, 0, "Got \"rehearse mode engaged\" {0}.", new object[] { eventArgs });
        // If sender is not a recorder, this yields null, and UpdateSlots then fails when it uses
        // it; that failure is caught and traced below.
        var recorder = sender as ConfigSerializerAspectToken;
        UpdateSlots(recorder);
      } catch (Exception e) {
        EmulatorListAspectToken.activeFont.TraceEvent(
            TraceEventType.Error, 0, "Error handling Recorder rehearse mode change: {0}.", new object[] { e.Message });
      }
    }

    /// <summary>
    /// Updates the "record return in" controls of the slots associated with a recorder to its rehearse mode.
    /// </summary>
    /// <param name="recorder">
    /// The recorder whose state did change.
    /// </param>
    private void UpdateSlots(ConfigSerializerAspectToken recorder) {
      ViewResolverAspectToken[] slots;
      lock (syncRoot) {
        // Configuration can be null when the first Configure failed, and in that case there is
        // nothing to switch.
        if (Configuration == null) {
          return;
        }

        // Only the slot array is read under the lock. The controls are switched afterwards, so
        // slow handlers never hold syncRoot.
        slots = Configuration.UncheckAction.ExitXmlFile(recorder);
      }

      // A null result means the recorder was not known when the current configuration was built,
      // for example one that attached afterwards.
      if (slots == null) {
        EmulatorListAspectToken.activeFont.TraceEvent(
            TraceEventType.Verbose, 0, "\"{0}\" is not associated with any rehearsal slots.", new object[] { recorder });
        return;
      }

      // Rehearse mode engaged enables the recorder's slot controls, and disengaged disables them.
      var switchType = recorder.ReplaceToolbar ? SwitchEventType.Enable : SwitchEventType.Disable;
      EmulatorListAspectToken.activeFont.TraceEvent(
          TraceEventType.Information,
          0,
          "Setting {0} \"record return in\" controls associated with \"{1}\" to {2}.",
          new object[] { slots.Length, recorder, switchType });
      // One args instance is shared by every slot in this update.
      var switchArgs = new SwitchValueEventArgs(switchType);
      foreach (var slot in slots) {
        slot.SearchComponent(switchArgs);
      }
    }

    /// <summary>
    /// Deconfigures this plugin and configures it again.
    /// </summary>
    private void Reconfigure() {
      // Deconfigure must run first so that every slot is switched off before the new configuration
      // enables the ones that apply.
      lock (reconfigureRoot) {
        Deconfigure();
        Configure();
      }
    }

    /// <summary>
    /// Configures this plugin.
    /// </summary>
    private void Configure() {
      EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Start, 0, "Configure");
      try {
        // The new configuration is built outside the lock, and only the swap is done under it, so
        // readers never wait on the build.
        var newConfiguration = new WindowAttributeAspectToken(framework, frameworkServices);
        lock (syncRoot) {
          if (Configuration != null) {
            // The previous configuration is disposed under the lock, so UpdateSlots can never read
            // from one that is half disposed.
            Configuration.Dispose();
          }

          Configuration = newConfiguration;
        }

        // Each recorder's slots are brought into line with its current rehearse mode straight
        // away, without waiting for a mode change event.
        foreach (ConfigSerializerAspectToken recorder in newConfiguration.UncheckAction.BatchBuildTemplate) {
          UpdateSlots(recorder);
        }
      } catch (Exception e) {
        EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Configure encountered error: {0}", new object[] { e.Message });
        // The error is rethrown after tracing. Callers that catch it leave the plugin with the
        // previous configuration, which has already been deconfigured.
        throw;
      } finally {
        EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Stop, 0, "Configure");
      }
    }

    /// <summary>
    /// Deconfigures this plugin, i.e. make it ready to reconfigure.
    /// </summary>
    private void Deconfigure() {
      EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Start, 0, "Deconfigure");
      try {
        WindowAttributeAspectToken current;
        lock (syncRoot) {
          current = Configuration;
          if (current == null) {
            // Nothing to undo before the first successful configuration.
            return;
          }
        }

        var disableArgs = new SwitchValueEventArgs(SwitchEventType.Disable);
        // Every slot known to ViewResolverAspectToken is disabled, not only the ones in the
        // current configuration, so no control stays enabled from an older setup.
        foreach (ViewResolverAspectToken slot in ViewResolverAspectToken.SortPlugin) {
          slot.SearchComponent(disableArgs);
        }

        // Services are rebuilt here, before the next Configure reads them.
        frameworkServices.BatchBuildTemplate();
        current.SearchComponent.SortVector();
      } finally {
        EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Stop, 0, "Deconfigure");
      }
    }

    /// <summary>
    /// Gets if a address is tied to a slot in the current considered rehearse mode.
    /// </summary>
    /// <param name="address">
    /// The <c><see cref="Address"/></c> to test.
    /// </param>
    /// <returns>
    /// The <c><see cref="bool"/></c>.
    /// </returns>
    private static bool IsSlotAddress(Address address) {
      return address.QualifiedTo >= HostCategory.Officer;
    }

    /// <summary>
    /// Gets the source pair of an address.
    /// </summary>
    /// <param name="address">
    /// The address.
    /// </param>
    /// <returns>
    /// The source pair.
    /// </returns>
    private CommandTreeAspectToken ToSourcePair(Address address) {
      return new CommandTreeAspectToken { Regularity = framework.UncheckAction(new Address(address.HostID, address.SubHost)),
                                          Regular = address.Slot };
    }
  }
}
