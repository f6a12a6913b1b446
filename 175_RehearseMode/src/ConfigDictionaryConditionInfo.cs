/*
 * Keeps one current SelectionResolverConditionInfo for the client and rebuilds it when the watched
 * rehearsal path maps change. It also rebuilds when a live domain registration change touches a
 * path the current configuration covers. Each rebuild swaps in a new configuration and disposes
 * the old one under syncRoot, with Start and Stop trace events around it. FormatLine exposes the
 * maps watcher to other code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
  internal sealed class ConfigDictionaryConditionInfo
  {
    private readonly CommandOptionsConditionInfo mapsWatcher;
    private readonly Client client;

    private readonly object syncRoot = new Object();
    private SelectionResolverConditionInfo pathsConfiguration;

    internal ConfigDictionaryConditionInfo(Client client)
    {
        this.client = client;

        mapsWatcher = new CommandOptionsConditionInfo(client.RehearsalPathsSpecifier);
        mapsWatcher.windowHeader += OnMapsChanged;

        StoreSettingsConditionInfo x = new StoreSettingsConditionInfo(client.RehearsalPathsSpecifier);
        x.outputDisposed += OnDomainRegistrationChanged;

        // Builds the first configuration so PathsConfiguration is set before any handler reads it.
        RebuildPathToSlotAssignments();
    }

    public CommandOptionsConditionInfo FormatLine => mapsWatcher;

    private SelectionResolverConditionInfo PathsConfiguration
    {
        get => pathsConfiguration;

        set => pathsConfiguration = value;
    }

    private void RebuildPathToSlotAssignments()
    {
      RehearsalEnvironment.Trace.TraceEvent
        (TraceEventType.Start, 0, "RebuildPathToSlotAssignments");
      try
      {
        lock (syncRoot)
        {
          // The replacement is created before the previous configuration is disposed, under the
          // lock so readers never see a disposed one.
          var newConfiguration = new SelectionResolverConditionInfo(client);
          // If the new configuration's constructor throws, the old one is never disposed and stays
          // current.
          if (PathsConfiguration != null) PathsConfiguration.Dispose();

          PathsConfiguration = newConfiguration;
        }
      }
      catch (Exception x)
      {
        RehearsalEnvironment.Trace.TraceEvent
          (TraceEventType.Error, 0, "RebuildPathToSlotAssignments encountered error: {0}", x.Message);
        // Rethrows after tracing, so the event raiser sees the failure; the finally block still
        // logs Stop.
        throw;
      }
      finally
      {
        RehearsalEnvironment.Trace.TraceEvent
          (TraceEventType.Stop, 0, "RebuildPathToSlotAssignments");
      }
    }

    private void OnMapsChanged(object sender, RegularitiesEventArgs e)
    {
      if (RehearsalEnvironment.Trace.Switch.ShouldTrace(TraceEventType.Information))
          RehearsalEnvironment.Trace.TraceEvent(
              TraceEventType.Information, 0, "Handling changed maps of {0}.",
              e.AssignerRegularities.AsString(false, true, " "));

      RebuildPathToSlotAssignments();
    }

    private void OnDomainRegistrationChanged(object sender, ResourceTableConditionInfo e)
    {
        RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Handling domain registration changes.");
        // Only addresses qualified at Confidence.IdsLive or higher count. The comparison uses the
        // enum's numeric values, so it depends on their order.
        PathId[] displayPaths = e.DisconnectNetwork.Where(address => (Int32) address.QualifiedTo >= (Int32)Confidence.IdsLive)
                               .Select(ToPathId).ToArray();

      if (displayPaths.Length == 0) return;

      Boolean path = false;

      lock (syncRoot)
      {
        // Distinct removes repeated paths before each one is tested with the configuration's
        // NavigateLine predicate. The decision is made under the lock, and the rebuild runs after
        // the lock is released.
        if (PathsConfiguration != null && displayPaths.Distinct().Any(PathsConfiguration.NavigateLine))
          path = true;
      }

      if (path) RebuildPathToSlotAssignments();
    }

    private PathId ToPathId(Address address)
    {
        return new PathId
        {
            Regularity = client.GetRegularityFromAddress(new Address(address.HostID, address.SubHost)),
            Regular = address.Slot
        };
    }
  }
}
