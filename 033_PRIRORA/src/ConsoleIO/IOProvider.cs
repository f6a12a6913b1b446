/*
 * Exposes console IO services to the audio engine and hardware layers as MEF exports, most of them
 * shared single instances. Port numbers are turned into terminals on the local host's address
 * through MADI connector indices. Path-number viewer changes are re-raised as typed events, and
 * display numbers are mapped to regular numbers. One part's constructor copies handlers from
 * injected listeners into static hooks on the engine's aliased types, then starts update handling.
 */
using System.ComponentModel.Composition;
using RehearseMode;
using PRIRORA.IODevice;
using AudioEngine;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.TalbeVik.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.UtilsLib;
using DevicePcpHandler = AudioEngine.DockingPaneFactory.SplitFile.ViewIcon;
using LayoutEventArgs = AudioEngine.DockingPaneFactory.SplitFile.AllocatePane;
using LayoutXRowUpdated = AudioEngine.DockingPaneFactory.SplitFile.DeployControl;
using LayoutYColUpdated = AudioEngine.DockingPaneFactory.SplitFile.RemovePlugin;
using DeckUpdatedEventHandler = AudioEngine.DockingPaneFactory.SplitFile.AddMethod;

namespace ConsoleIO
{
    internal interface ProjectEventArgs
    {
        SubHostID SubHostId { get; }
        int SlotIndex { get; }
        string SlotName { get; }
    }

    /// <summary>
    /// Shared creation policy gives one instance per container, so callers all reach the same part.
    /// </summary>
    [Export(typeof(IHasMidiControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OutlineHelper : IHasMidiControllers
    {
        public OutlineHelper()
        {
        }

        /// <summary>
        /// Keeps no state and passes the channel index straight to a static engine call.
        /// </summary>
        MidiController IHasMidiControllers.GetMidiController(int channelIndex)
        {
            return AudioEngine.DockingPaneFactory.SplitFile.QuoteComponent(channelIndex);
        }
    }

    [Export(typeof(ServerServiceServerLayout))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PageInfo : ServerServiceServerLayout
    {
        /// <summary>
        /// Read once at construction; the methods below cast it to Domain to reach its address.
        /// </summary>
        private readonly Host _host;

        [ImportingConstructor]
        private PageInfo([Import] IProvidesLocalHost providesLocalHost)
        {
            _host = providesLocalHost.LocalHost;
        }

        Terminal ServerServiceServerLayout.DeployIcon(int portNumber)
        {
            var madiConnector = MadiConnector.Get(portNumber);
            // Transmit terminal: the host ID paired with the connector's TxIndex narrowed to
            // short; PrintStub does the same with RxIndex.
            return new Terminal(((Domain)_host).Address.HostID, (short)madiConnector.TxIndex);
        }

        Terminal ServerServiceServerLayout.PrintStub(int portNumber)
        {
            var madiConnector = MadiConnector.Get(portNumber);
            return new Terminal(((Domain)_host).Address.HostID, (short)madiConnector.RxIndex);
        }
    }

    [Export]
    [Export(typeof(DeviceListServerLayout))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StubManager : DeviceListServerLayout
    {
        private readonly SubHostLookup subHostLookup;
        /// <summary>
        /// Filled once by the static constructor and shared by every instance; the constructor's
        /// subscriptions iterate it.
        /// </summary>
        private static readonly AssignerRegularity[] _pathNumMapViewerPathRegularities;

        public static AssignerRegularity[] GenerateDockingPane
        {
            get { return _pathNumMapViewerPathRegularities; }
        }

        IEnumerable<AssignerRegularity> DeviceListServerLayout.UncheckMethod
        {
            get { return GenerateDockingPane; }
        }

        [ImportingConstructor]
        private StubManager(SubHostLookup subHostLookup)
        {
            this.subHostLookup = subHostLookup;
            // Each control's ValueChanged is hooked here, so one subscription exists per
            // regularity in the static array for this shared instance.
            foreach (PathNumMapViewerControl pathNumMapViewerControl in GenerateDockingPane.Select(pathRegularity => PathNumMapViewer.TheViewer.GetMapViewerControl(pathRegularity)))
            {
                ((FunctionViewerControl)pathNumMapViewerControl).ValueChanged += OnMapViewerValueChanged;
            }
        }

        static StubManager()
        {
            AssignerRegularity[] pathNumMapViewerPathRegularities = new[]
            {
                AssignerRegularity.PreMicInputs,
                AssignerRegularity.PreLineInputs
            };
            // Dry regularities are kept only when dry paths are enabled; for example, with
            // HasDryPaths false and PreMicInputs dry, only PreLineInputs remains.
            _pathNumMapViewerPathRegularities = pathNumMapViewerPathRegularities.Where(pathRegularity => Options.Options.HasDryPaths || !AssignerRegularityHelper.IsDry(pathRegularity)).ToArray();
        }

        private void OnMapViewerValueChanged(object sender, EventArgs e)
        {
            // The sender is expected to be a path-number viewer control, whose regularity becomes
            // the payload of the raised event.
            PathNumMapViewerControl pathNumMapViewerControl = sender as PathNumMapViewerControl;
            AssignerRegularity eventPathRegularity = pathNumMapViewerControl.PathRegularity;
            var eventArgs = new SolutionLoaderServerLayout(eventPathRegularity);
            RaiseActiveManager(eventArgs);
        }

        public SubHost DisconnectAspect(AssignerRegularity pathRegularity)
        {
            SubHostID subHostID = pathRegularity.ToSubHostId();
            return subHostLookup.GetSubHost(subHostID);
        }

        public IEnumerable<int> QuoteReference(AssignerRegularity pathRegularity)
        {
            Dictionary<int, int> pathNumMapViewerVisibleDisplayToRegularNumberMaps = PathNumMapViewer.TheViewer.GetDisplayToRegular(pathRegularity);
            // The map is fetched now, but filtering runs lazily on enumeration; with map {1→5,
            // 2→6} and visible [1, 3, 2], the result is 5, 6 because 3 has no key.
            return PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(pathRegularity).Where(pathNumMapViewerVisibleDisplayToRegularNumberMaps.ContainsKey).Select(displayNumber => pathNumMapViewerVisibleDisplayToRegularNumberMaps[displayNumber]);
        }

        public event EventHandler<SolutionLoaderServerLayout> activeManager;

        private void RaiseActiveManager(SolutionLoaderServerLayout eventArgs)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null invocation.
            EventHandler<SolutionLoaderServerLayout> handler = activeManager;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }

    [Export(typeof(FileListServerLayout))]
    internal sealed class DatabaseHelper : FileListServerLayout
    {
        [ImportingConstructor]
        private DatabaseHelper(MadiPortsSignalLockStatusListener signalLockStatusListener,
            MadiPortsRedundancyController redundancyController, BlacklightPortUpdatesHandler portUpdatesHandler)
        {
            // These are static assignments, so the hooks stay in place beyond this object's
            // lifetime and a later construction would overwrite them.
            LayoutYColUpdated.SearchPartition = signalLockStatusListener.SignalLockUpdateHandler;
            LayoutXRowUpdated.UpdateDisk = redundancyController.HardwareRangeRedundancyController;
            DeckUpdatedEventHandler.GenerateDockingPane = portUpdatesHandler.DeviceTypeChangeAnnouncer;
            LayoutEventArgs.SearchPartition = portUpdatesHandler.SignalLockUpdateHandler;
            DevicePcpHandler.InsertSymbol = portUpdatesHandler.RedundancyController;
            // Called last so that updates arriving once handling starts find every hook already
            // assigned.
            portUpdatesHandler.StartHandlingUpdates();
        }
    }
}
