/*
 * Starts network browsing when the component's imports are satisfied and restarts it whenever the
 * configured network interfaces change. Each start first starts every imported environment, which
 * happens once until the environments are stopped. It then works out the interface indices and,
 * when there are any, swaps in a new browsing client and passes the same indices to service
 * discovery. ToggleFileAndAttachConnection undoes this: it resolves the client, stops the
 * discovery timer and stops the environments, which clears the started flag so the next start runs
 * them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class OutlineProviderGroupAttribute : IPartImportsSatisfiedNotification, IServerBootstrapComponent
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information);

        private readonly TempestDanteEnvironment[] environments;

        /// <summary>
        /// Null until a start finds interface indices, then replaced on every later start that
        /// finds them.
        /// </summary>
        private ClientTokenGroupAttribute? browsingClient;

        /// <summary>
        /// Set by StartEnvironments and cleared by StopEnvironments, so DeleteMemory runs once per
        /// start and stop cycle however many times StartBrowsing is called.
        /// </summary>
        private bool environmentsStarted;

        [ImportingConstructor]
        private OutlineProviderGroupAttribute([ImportMany] IEnumerable<TempestDanteEnvironment> environmentParts)
        {
            TraceConstruction();

            // Copying the imports into an array means start and stop always walk the same set of
            // environments.
            environments = environmentParts.ToArray();

            // Subscribing here makes every change to the configured interfaces run StartBrowsing
            // again, alongside the first run from OnImportsSatisfied.
            NicsSelectionInitialiser.Instance.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged;
        }

        public void TraceConstruction() => this.TraceConstructionExtension();

        void IPartImportsSatisfiedNotification.OnImportsSatisfied() => StartBrowsing();

        private void OnConfiguredInterfacesChanged(object? sender, EventArgs args) => StartBrowsing();

        /// <summary>
        /// Returns null when configuration is switched off, when it is still waiting to be
        /// specified, or when no interfaces have been configured. Otherwise it returns the Index of
        /// each configured interface and logs their names.
        /// </summary>
        private int[]? GetNetworkIndices()
        {
            if (ProvidesConfiguredInterfacesExtensions.DoNotConfigure(NicsSelectionInitialiser.Instance))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "TempestDante.Browsing: browsing will not be undertaken.");
                return null;
            }

            if (ProvidesConfiguredInterfacesExtensions.IsStillWaitingForSpecification(NicsSelectionInitialiser.Instance))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: browsing can not be undertaken yet.");
                return null;
            }

            int[]? networkIndices;
            var configuredInterfaces = NicsSelectionInitialiser.Instance.ConfiguredInterfaces;

            if (configuredInterfaces is not null)
            {
                var managerInterfaces = configuredInterfaces.Select(pair => pair.Value).ToArray();
                traceSource.TraceEvent(TraceEventType.Information, 0, $"TempestDante.Browsing: browsing will use {managerInterfaces.Select(managerInterface => managerInterface.Name).AsString(false, true, " ")}.");
                networkIndices = managerInterfaces.Select(managerInterface => managerInterface.Index).ToArray();
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults.");
                networkIndices = null;
            }

            return networkIndices;
        }

        private void StartBrowsing()
        {
            // Environments are started before the indices are checked, so they run even when no
            // browsing client is built.
            StartEnvironments();

            var networkIndices = GetNetworkIndices();

            // A null result from any branch of GetNetworkIndices leaves the current client, if
            // any, untouched and builds no new one.
            if (networkIndices == null)
            {
                return;
            }

            // Each interface change resolves the previous client and builds a new one, so only
            // the latest client runs and is reached by shutdown.
            browsingClient?.ResolvePartition();
            browsingClient = new ClientTokenGroupAttribute(SelectionInvokerGroupAttribute.PublishGroup, environments, networkIndices);
            browsingClient.ShowActivator();
            ServiceDiscoveryManager.Instance.SetNetworkIndices(networkIndices);
        }

        /// <summary>
        /// The client is resolved before the discovery timer and the environments are stopped.
        /// </summary>
        public void ToggleFileAndAttachConnection()
        {
            browsingClient?.ResolvePartition();
            ServiceDiscoveryManager.Instance.BrowseStopTimer();
            StopEnvironments();
        }

        private void StartEnvironments()
        {
            if (environmentsStarted)
            {
                return;
            }

            foreach (var environment in environments)
            {
                environment.DeleteMemory();
            }

            environmentsStarted = true;
        }

        private void StopEnvironments()
        {
            foreach (var environment in environments)
            {
                environment.ChangeDevice();
            }

            environmentsStarted = false;
        }
    }
}
