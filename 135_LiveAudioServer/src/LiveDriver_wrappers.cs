/*
 * Supplies shared MEF-exported services that connect the live audio server to the device,
 * routing-rehearsal and assigner libraries. Most of them subscribe to events from injected
 * reporters in their importing constructors and turn those events into their own state and change
 * events. Offline device settings changes set a dirty flag, viewer value changes become
 * displayed-regulars events, and snapshot recall toggles a buffering request. Tie-line maximum and
 * highest-routed reports re-bound an assigner knob. The remaining services are fixed-answer policy
 * objects or status-bar warning handlers, and no subscription made here is removed anywhere in
 * this code.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.ConsoleIO;
using PRIRORA.AudioServer.IO;
using PRIRORA.RehearseMode;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once ClassNeverInstantiated.Local
    internal sealed class DeploymentManagerActivityService: ISnapshotable<OfflineDeviceSettingsCollection>, ISnapshotable, IHasMutableData
    {
        private readonly OfflineDeviceSettingsExporter _settingsExporter;
        private readonly IConfiguresOfflineDevices _devicesCollection;
        private readonly IAppliesOfflineDevicesSettings _devicesSettingsApplier;

        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private DeploymentManagerActivityService(OfflineDeviceSettingsExporter settingsExporter, IConfiguresOfflineDevices devicesCollection, IAppliesOfflineDevicesSettings devicesSettingsApplier)
        {
            _settingsExporter = settingsExporter;
            _devicesCollection = devicesCollection;
            _devicesSettingsApplier = devicesSettingsApplier;

            // This subscription is the only thing that sets DataChanged, so any SettingsChanged
            // from the exporter marks the data dirty until ResetDataChanged runs.
            _settingsExporter.SettingsChanged += OnSettingsChanged;
        }

        private static readonly TraceSource TrSource = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", SourceLevels.Information);

		/// <summary>
		/// Both the setter path and the reset path check the current value first, so the verbose
		/// trace is written only on a real transition.
		/// </summary>
		public bool DataChanged { get; private set; }

		void IHasMutableData.ResetDataChanged()
		{
			if (!DataChanged) return;
				
			TrSource.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
			DataChanged = false;
		}

        /// <summary>
        /// DataChanged is not touched here directly; it only becomes true if the exporter raises
        /// SettingsChanged in response to the deletion.
        /// </summary>
        public void ClearSnapshotableData()
        {
            TrSource.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
            _devicesCollection.DeleteAllConfigurations();
        }
	
        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            // Read from the exporter on every access rather than cached, so the snapshot always
            // reflects the exporter's current settings.
            get { return _settingsExporter.Settings; }
        }

        /// <summary>
        /// Both paths return true, so the return value does not report the outcome of applying the
        /// settings.
        /// </summary>
        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            // An empty snapshot skips the applier entirely, so existing offline settings are kept
            // rather than cleared.
            if(!snapshot.Any()) return true; // nothing to load...
			
            TrSource.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
            _devicesSettingsApplier.ApplySettings(snapshot);

            return true;
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            if (DataChanged) return;
				
            TrSource.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
            DataChanged = true;
        }
    }

	[PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISpecifiesRehearsalPaths))]
    [Export]
    // ReSharper disable once ClassNeverInstantiated.Local
    internal sealed class ActivityScopeActivityService : ISpecifiesRehearsalPaths
	{
        private readonly SubHostLookup _subHostLookup;

        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private ActivityScopeActivityService(SubHostLookup subHostLookup)
        {
            _subHostLookup = subHostLookup;
            
            // Select is lazy and is realized by the foreach below, so each supported regularity's
            // viewer control is fetched once here and subscribed to.
            var viewerControls = SupportedRegularities.Select(PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetMapViewerControl);
            foreach (var viewerControl in viewerControls)
            {
                viewerControl.ValueChanged += OnViewerValueChanged;
            }
        }

        #region Regulartics
        // ReSharper disable CollectionNeverUpdated.Local
        private static readonly AssignerRegularity[] Regularity = new[] { AssignerRegularity.AudioIoViewerConnect, AssignerRegularity.DanteVirtualIoConnect }.ToArray();
        // ReSharper restore CollectionNeverUpdated.Local

        public static AssignerRegularity[] SupportedRegularities
		{
			get { return Regularity; }
		}

		IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
		{
			get { return SupportedRegularities; }
		}
		#endregion

        private void OnViewerValueChanged(object sender, EventArgs e)
        {
            // The "as" cast gives null for any sender that is not a PathNumMapViewerControl, and
            // reading PathRegularity would then throw a NullReferenceException.
            var pathRegularity = (sender as PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewerControl).PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(pathRegularity));
        }

        /// <summary>
        /// The regularity is converted to its sub-host id and resolved through the injected lookup.
        /// </summary>
        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            var subHostId = regularity.ToSubHostId();
            return _subHostLookup.GetSubHost(subHostId);
        }

        /// <summary>
        /// Visible display numbers that have no entry in the map are dropped, for example visible
        /// {1, 2, 5} with map {1→10, 2→11} yields {10, 11}; the map and visible list are fetched
        /// now, but the filtering runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            var displayToRegularMap = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            return visibleDisplayNumbers.Where(displayToRegularMap.ContainsKey).Select(n => displayToRegularMap[n]);
        }

        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a NullReferenceException.
            var eh = DisplayedRegularsChanged;
            if (eh != null) eh(this, e);
        }
	}

	/// <summary>
	/// The server-specific implementation of <see cref="PRIRORA.RehearseMode.Client" /> tailored for the LiveAudioServer.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(Client))]
    // ReSharper disable once UnusedMember.Global
	public class WindowSerializerActivityService : Client
	{
        #region Dependencies
		private readonly ActivityScopeActivityService _routingRehearsalScreenlet;
		#endregion

        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private WindowSerializerActivityService(ConsoleSampleRateStatus sampleRateStatus, ActivityScopeActivityService routingRehearsalScreenlet)
        {
            // Subscribing before reading the initial rate means a change after this point is still
            // seen; .Value throws InvalidOperationException if the status has no rate.
            sampleRateStatus.SampleRateChanged += OnSampleRateChanged;
            // ReSharper disable once PossibleInvalidOperationException
            SampleRate = sampleRateStatus.SampleRate.Value; // The LiveAudioServer always has a sample rate

            _routingRehearsalScreenlet = routingRehearsalScreenlet;
        }

		#region Implementation of Client
        /// <summary>
        /// The inverse of ToSubHostId for the supported regularities; ToDictionary would throw
        /// ArgumentException if two of them produced the same sub-host id.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> Map = ActivityScopeActivityService.SupportedRegularities.ToDictionary(x => x.ToSubHostId(), x => x);

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get { return _routingRehearsalScreenlet; }
        }

        /// <summary>
        /// An address whose sub-host matches one of the two supported regularities returns that
        /// regularity, and every other sub-host returns Invalid.
        /// </summary>
        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            var asH = (SubHostID)address.SubHost;
            if (Map.ContainsKey(asH))
                return Map[asH];

            return AssignerRegularity.Invalid;
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get { return AssignerControlLocation.AssignersExtreme; }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { return AssignerFunctionLocation.Assigners; } 
        }
        #endregion

        /// <summary>
        /// The new rate is read back from the sender, cast to SampleRateStatus, rather than from
        /// the event arguments.
        /// </summary>
        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // ReSharper disable once PossibleInvalidOperationException
            SampleRate = ((SampleRateStatus)sender).SampleRate.Value;
        }
	}

    [Export(typeof (ISpecifiesDevicesBehaviour))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class XmlFileResolverActivityService : ISpecifiesDevicesBehaviour
	{
		/// <summary>
		/// A constant answer, so offline changes are permitted for every device this policy covers.
		/// </summary>
		public bool AllowsOfflineChanges { get { return true; } }
	}

    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class DirectoryOptionsActivityService : IRequestsGlobalRenraTroTxBuffering
    {
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private DirectoryOptionsActivityService(SnapshotRecallStateReporter snapshotRecallStateReporter)
        {
            // RequestedState simply mirrors whether a snapshot is being recalled, so buffering is
            // requested for the duration of each recall.
            snapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += OnSnapshotIsBeingRecalledChanged;
        }

        private bool _requestedState;

        public bool RequestedState
        {
            get { return _requestedState; }

            private set
            {
                // Assigning the current value again returns early, so RequestedStateChanged fires
                // only on an actual change.
                if (_requestedState == value) return;

                _requestedState = value;
                OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged;

        private void OnRequestedStateChanged()
        {
            var eh = RequestedStateChanged;
            if (eh != null) eh(this, EventArgs.Empty);
        }

        private void OnSnapshotIsBeingRecalledChanged(object sender, EventArgs e)
        {
            // The sender is cast directly, so an event raised by any other type would throw
            // InvalidCastException.
            var reporter = (SnapshotRecallStateReporter) sender;
            RequestedState = reporter.SnapshotIsBeingRecalled;
        }
    }

    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class GroupProviderActivityService : ISpecifiesEnvironmentConfiguration
    {
        /// <summary>
        /// Fixed policy values: metering is reported as disabled and the controller as heavyweight.
        /// </summary>
        public bool MeteringIsEnabled { get { return false; } }
        public bool HeavyweightController { get { return true; } }
    }

	[Export(typeof(IHandlesAssignmentConflicts))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OutlineListActivityService : IHandlesAssignmentConflicts
	{
		/// <summary>
		/// The failure is only reported as a long-duration warning on the status bar, with the
		/// message built from the routes, the device name and the result's description.
		/// </summary>
		void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routes, Result result, DanteDeviceDriver device)
		{
			StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to transfer route to {0} {1}: {2}.",
				routes, device.Name, result.ToDescription()), MsgAssignerArgs.StatusMessageDuration.Long));
		}

		/// <summary>
		/// The settings argument is not used in the message; only the device name is reported.
		/// </summary>
		void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
		{
			StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to transfer all settings to {0}.",
				device.Name), MsgAssignerArgs.StatusMessageDuration.Long));
		}
	}

	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class StreamStreamActivityService : TextGenericFunction
	{
        #region Backing field
        private static readonly string[] Names = { "LDEN", "LDE Name", "Live Dante Expansion device name" };
        private static readonly FunctionId FuncId = new FunctionId(
            "NetworkDeviceName",
            AssignerRegularity.LiveDanteExpansionConnect, 1, 0);
        #endregion

        /// <summary>
        /// The base starts with an empty text value before the assigner function, console storage
        /// and no-grouping behaviour are attached.
        /// </summary>
        public StreamStreamActivityService() : base(new TextValueEventArgs(string.Empty))
	    {
	        // Init the base with our individual traits.
	        SetFunctions(genericFunction: new TextGenericAssignerFunction(FuncId, Names, this),
	            genericStorage: new ConsoleStorageGenericStorage(this), genericGrouping: new NoGenericGrouping(this));

            // This static flag is checked only once at construction, so changing it later does not
            // alter the input validity of this function.
            if (PartitionLayoutActivityService.ClonePane)
                GenericAssignerFunction.SetInputValidity(InputValidity.AdditionalEgressRefusesContent, true);
        }
        
        /// <summary>
        /// Pushing to hardware here only raises DisplayNameChanged; subscribers are expected to
        /// read the current text themselves.
        /// </summary>
        protected override void UpdateHardware()
        {
            OnDisplayNameChanged();
        }

        public event EventHandler DisplayNameChanged;

        private void OnDisplayNameChanged()
        {
            var eh = DisplayNameChanged;
            if (eh != null) eh(this, EventArgs.Empty);
        }
    }
    
    /// <summary>
    /// A Live Dante Expansion virtual tie line count control/indication mechanism that is driven by the
    /// <see cref="IProvidesLiveDanteExpansionVirtualTieLineCount" /> export and acts as
    /// <see cref="IClampsLiveDanteExpansionVirtualTieLineCount" />.
    /// </summary>
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	[Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    // ReSharper disable once ClassNeverInstantiated.Local
	internal sealed class StubManagerActivityService : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IProvidesVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
	{
        #region Dependencies & backing fields
		/// <summary>
		/// The two reporters supply the upper and lower bounds of the count; their latest values
		/// are cached in the fields below to detect changes.
		/// </summary>
		private readonly LdeMaxPermittedVtlsReporter _maxPermittedVtlsReporter;
		private readonly HighestRoutedLdeVtlNumberReporter _highestRoutedLdeVtlNumberReporter;
        private uint _highestRoutedVtl;
        private uint _maximumVtls;
        private bool _clampToMax;
        /// <summary>
        /// Used both as the base minimum and as the initial cached highest-routed value.
        /// </summary>
        private const ushort MinimumCount = 0;

		[ImportingConstructor]
		// ReSharper disable once UnusedMember.Local
        private StubManagerActivityService(LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter, HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumberReporter)
			: base(new RealValueEventArgs(), MinimumCount, maxPermittedVtlsReporter.MaximumVtls)
		{
			_maxPermittedVtlsReporter = maxPermittedVtlsReporter;
			_highestRoutedLdeVtlNumberReporter = highestRoutedLdeVtlNumberReporter;

            // Start off with no routed tie lines and the full permitted maximum.
            _highestRoutedVtl = MinimumCount;
            // Matches the maximum passed to the base constructor above, so the range starts as 0
            // to the permitted maximum.
            _maximumVtls = maxPermittedVtlsReporter.MaximumVtls;

            SetFunctions(genericFunction: new KnobGenericAssignerFunction(FuncId, DisplayAs.Integer, Names, this),
                genericStorage: new ShowfileStorageGenericStorage(this), genericGrouping: new NoGenericGrouping(this));

			_maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
			_highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtlChanged += OnHighestRoutedVtlChanged;

			// Forcing applies the grouped bounds once even when the reporter values equal the
			// freshly cached ones.
			UpdateMinMax(true);
        }

		private static readonly TraceSource TrSource = new SeverityTraceSource("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction", SourceLevels.Information);

        private static readonly string[] Names = { "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count" };
        private static readonly FunctionId FuncId = new FunctionId(
            "VirtualTieLinesCount",
            AssignerRegularity.LiveDanteExpansionConnect, 1, 0);
        #endregion

        /// <summary>
        /// Re-reads both reporters, updates the cache and applies the highest routed VTL number as
        /// the minimum and the permitted count as the maximum, so the count cannot drop below a
        /// routed tie line; for example a null highest number and a maximum of 64 gives bounds 0
        /// and 64, applied only when forced or when either value changed.
        /// </summary>
        private void UpdateMinMax(bool force)
		{

            // A null highest-routed number is treated as 0, the same as having no routed tie
            // lines.
            ushort oldNumberOfHighestRoutedLdeVtl = _highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtl ?? 0;
		    uint oldMaximumVtls = _maxPermittedVtlsReporter.MaximumVtls;

			var modified = false;

			if (_highestRoutedVtl != oldNumberOfHighestRoutedLdeVtl)
            {
				_highestRoutedVtl = oldNumberOfHighestRoutedLdeVtl;
                modified = true;
            }

            if (_maximumVtls != oldMaximumVtls)
            {
                _maximumVtls = oldMaximumVtls;
                modified = true;
            }

            if (!force && !modified) return;

            TrSource.TraceEvent(TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).",
				_highestRoutedVtl, _maximumVtls, CurrentIntValue);
			SetGroupedMinMax(_highestRoutedVtl, _maximumVtls);
        }

		protected override void UpdateHardware()
		{
			// Only the CountChanged event is raised; listeners read the new count through
			// IProvidesVirtualTieLineCount.Count.
			TrSource.TraceEvent(TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", CurrentIntValue);
			OnCountChanged();
		}

        ushort IProvidesVirtualTieLineCount.Count 
        { 
            // The current integer value is narrowed to ushort to fit the interface.
            get { return (ushort)CurrentIntValue; } 
        }

        public event EventHandler CountChanged;

        private void OnCountChanged()
        {
            var eh = CountChanged;
            if (eh != null) eh(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false when the requested state is already in effect and true when it toggles;
        /// clamping also moves the value to the current maximum, while unclamping leaves the value
        /// where it is.
        /// </summary>
        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clampToMax)
        {
            if (_clampToMax == clampToMax) return false; // no-op

            _clampToMax = clampToMax;

            // When clamped, jump straight to the maximum.
            if (_clampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue), false);

            // Input validity tracks the clamp, so while clamped the assigner marks input as
            // refused and otherwise as exact.
            GenericAssignerFunction.SetInputValidity(_clampToMax ? InputValidity.AdditionalEgressRefusesContent : InputValidity.Exact, true);

            return true;
        }

        private void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            // The bounds are updated first, so a clamped value is set only after the new maximum
            // has been applied.
            UpdateMinMax(false);

            // When clamped, follow the new maximum.
            if (_clampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue), false);
        }

        private void OnHighestRoutedVtlChanged(object sender, EventArgs e)
        {
			// Only the bounds are refreshed here; the current value is not changed by this
			// handler.
			UpdateMinMax(false);
		}
    }
}
