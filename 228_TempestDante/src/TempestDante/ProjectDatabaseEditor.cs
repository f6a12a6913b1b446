/*
 * MEF bootstrap part that, once its imports are satisfied and again on each change of the
 * configured network interfaces, starts the Dante environments and then, if interface indices are
 * available, starts a new browsing map on them. That map replaces any previous one, and the same
 * indices go to ServiceDiscoveryManager. DeployEditor undoes this by stopping the current map,
 * then service discovery, then the environments. _startStopStatus keeps repeated readiness passes
 * from starting the environments again until they have been stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Browsing;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// The bootstrap component which starts the environments and the browsing on the configured network interfaces.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ProjectDatabaseEditor : IPartImportsSatisfiedNotification, IServerBootstrapComponent
    {
        #region Fields

        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information);

        /// <summary>
        /// Every exported environment supplied at construction, copied into an array so start and
        /// stop walk the same fixed set.
        /// </summary>
        private readonly TempestDanteEnvironment[] _tempestDanteEnvironments;

        /// <summary>
        /// The map most recently started by a successful pass; null until then.
        /// </summary>
        private GroupDesignerDatabaseEditor _selectedMap;

        /// <summary>
        /// True between StartEnvironments and StopEnvironments.
        /// </summary>
        private bool _startStopStatus;

        #endregion


        #region Constructors

        [ImportingConstructor]
        private ProjectDatabaseEditor([ImportMany] IEnumerable<TempestDanteEnvironment> tempestDanteEnvironments)
        {
            TraceConstruction();

            // ToArray enumerates the imports once here, so later loops do not enumerate the MEF
            // sequence again.
            _tempestDanteEnvironments = tempestDanteEnvironments.ToArray();

            // Each later interface change reruns the whole readiness pass, so a new interface
            // selection restarts browsing with the new indices.
            NicsSelectionInitialiser.Instance.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged;
        }

        #endregion


        #region Methods

        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }


        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            _OnSolteRenReady();
        }

        private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
        {
            _OnSolteRenReady();
        }

        private int[]? _DetermineNetworkIndices()
        {
            // Each of the three null returns in this method makes the caller return early, so any
            // map already running is left unchanged.
            if (NicsSelectionInitialiser.Instance.DoNotConfigure())
            {
                s_traceSource.TraceEvent(TraceEventType.Warning, 0, "TempestDante.Browsing: browsing will not be undertaken.");
                return null;
            }

            if (NicsSelectionInitialiser.Instance.IsStillWaitingForSpecification())
            {
                s_traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: browsing can not be undertaken yet.");
                return null;
            }

            // Null here means no explicit configuration was made.
            PerNetworkResources<ManagerInterface>? nics = NicsSelectionInitialiser.Instance.ConfiguredInterfaces;
            if (nics != null)
            {
                ManagerInterface[] mgrInterfaces = nics.Select(x => x.Value).ToArray();
                s_traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: browsing will use {0}.", mgrInterfaces.Select(x => x.Name).AsString(false, true, @" "));

                // Indices keep the order of the configured interfaces; for example, interfaces
                // with indices 3 and 5 give [3, 5], which both the new map and service discovery
                // receive.
                return mgrInterfaces.Select(x => x.Index).ToArray();
            }

            s_traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults.");
            return null;
        }

        private void _OnSolteRenReady()
        {
            // The environments start even when no indices are available yet.
            StartEnvironments();

            int[]? networkIndices = _DetermineNetworkIndices();
            if (networkIndices == null)
            {
                return;
            }

            // Each successful pass stops the previous map before replacing it, so only the
            // latest one runs and is stopped on shutdown.
            if (_selectedMap != null)
            {
                _selectedMap.ExtractBuilder();
            }

            _selectedMap = new GroupDesignerDatabaseEditor(LineSetDatabaseEditor.InsertXmlFile, _tempestDanteEnvironments, networkIndices);

            // Started only after the previous map has been stopped and this one built.
            _selectedMap.TestEmulator();

            // Service discovery is given the same indices as the browsing map.
            ServiceDiscoveryManager.Instance.SetNetworkIndices(networkIndices);
        }

        /// <summary>
        /// Stops browsing and service discovery, then stops the environments.
        /// </summary>
        public void DeployEditor()
        {
            // Stopping the map first ends browsing before service discovery and the environments
            // it uses are stopped.
            if (_selectedMap != null)
            {
                _selectedMap.ExtractBuilder();
            }

            ServiceDiscoveryManager.Instance.BrowseStopTimer();
            StopEnvironments();
        }

        private void StartEnvironments()
        {
            // The environments are started only once until they are stopped.
            if (_startStopStatus)
            {
                return;
            }

            foreach (TempestDanteEnvironment tempestDanteEnvironment in _tempestDanteEnvironments)
            {
                tempestDanteEnvironment.PublishEditor();
            }

            // Record the current state
            _startStopStatus = true;
        }

        private void StopEnvironments()
        {
            foreach (TempestDanteEnvironment tempestDanteEnvironment in _tempestDanteEnvironments)
            {
                // Resetting the flag afterwards lets a later readiness pass start the environments
                // again.
                tempestDanteEnvironment.SaveTreeNode();
            }

            // Record the current state
            _startStopStatus = false;
        }

        #endregion
    }
}
