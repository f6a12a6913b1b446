using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.SB_16_12.Devices;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Implements the SB 16.12 A device driver.
	/// </summary>
	[SB_16_12_Specification(
		16, 
		8, 
		0,
		0,
		4,
		4,
		2,
		ImplementsRenraTroProtocol = true)]
	[DeviceContracts]
	[DeviceClassification(@"SB 16.12", false)]
    internal sealed class DirectoryCollectionDriveConverter : RegistryDriveConverter, IHasRecalibrateAllParameter
    {
	    private DeviceIOCollection deviceIOCollection;
	    private List<DeviceParameter> deviceParameters;
	    private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
	    private EnumeratedParametersCollection<PRIRORA.SB_16_12.DeviceParameterId> parameterCollection;
	    private LogicalOrDeviceParameter contextSensitivityParameter;
	    private LogicalOrDeviceParameter micPadParameter;
	    private MultiSwitchStateDeviceParameter clearAllAttentionParameter;
	    private MultiSwitchStateDeviceParameter recalibrateAllParameter;
	    private ComparisonDeviceParameter comparisonParameter;
	    private OwnershipMacroDeviceParameter firstOwnershipMacro;
	    private OwnershipMacroDeviceParameter secondOwnershipMacro;
	    private OwnershipMacroDeviceParameter thirdOwnershipMacro;
	    private LocalOwnershipStateDeviceParameter localOwnershipParameter;
	    private IntDeviceParameter captureSelectParameter;
	    private RoutingDevice routingDevice;
	    private DeviceSampleRateHandler sampleRateHandler;

        /// <summary>
        /// Creates an SB 16.12 A device driver
        /// </summary>
        public DirectoryCollectionDriveConverter(
			IHostsDevices host,
			ushort indexOnHost)
			: base(host, indexOnHost)
        {
        }

	    private static readonly SeverityTraceSource trace = new SeverityTraceSource(@"SB_16_12.Driver.SB_16_12_A_DeviceDriver");
	    private static readonly SeverityTraceSource traceInfo = new SeverityTraceSource(@"SB_16_12.Driver.SB_16_12_A_DeviceDriver(info)", SourceLevels.Information);

	    /// <summary>
	    /// Gets the device type-specific Severity trace for errors and warnings.
	    /// </summary>
	    public override SeverityTraceSource Trace
	    {
		    get { return trace; }
	    }

	    /// <summary>
	    /// Gets the device type-specific Severity trace for informational messages.
	    /// </summary>
	    public override SeverityTraceSource InfoTrace
	    {
		    get { return traceInfo; }
	    }

	    /// <summary>
	    /// Gets the prefix used for all PRIRORA Conf-Mon control names.
	    /// </summary>
	    public override string ParameterNamePrefix
	    {
		    get { return @"SB_16_12.DeviceA."; }
	    }

	    /// <summary>
	    /// Gets an instance of the local ownership state parameter for this device.
	    /// </summary>
	    /// <remarks>May be a new or shared instance of LocalOwnershipStateDeviceParameter.</remarks>
	    protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
	    {
		    get { return localOwnershipParameter; }
	    }

	    public MultiSwitchStateDeviceParameter RecalibrateAllParameter
	    {
		    get { return recalibrateAllParameter; }
	    }

	    public override DeviceParameter GetClearAllAttentionDeviceParameter()
	    {
		    return clearAllAttentionParameter;
	    }

	    protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
	    {
		    return new ActionContextDriveConverter();
	    }

	    protected override void HandleRoutingDeviceChanged()
	    {
		    // The old handler is unhooked before the field is replaced, so a routing device swap
		    // never leaves this driver subscribed to two handlers.
		    if (sampleRateHandler != null)
			    sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
		    // If the host is gone, the previous routing device and handler stay in place and the
		    // handler is re-subscribed below.
		    if (base.DanteRoutingDeviceHost != null)
		    {
			    routingDevice = base.DanteRoutingDeviceHost.RoutingDevice;
			    sampleRateHandler = base.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
		    }
		    if (sampleRateHandler != null)
			    sampleRateHandler.StatusChanged += HandleSampleRateStatusChanged;
		    // Base handling runs after the local fields are updated, so anything it triggers sees
		    // the current routing device.
		    base.HandleRoutingDeviceChanged();
	    }

	    private void HandleSampleRateStatusChanged(object sender, EventArgs e)
	    {}

	    public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return renraTroParametersBuilder;
		}

	    protected override void HandleBuiltAndRegisteredIO()
		{
			// Switch registration here needs the IO collection cached by BuildIOParameters and the
			// parameters attached earlier.
			ViewDialogAndAddCommand(deviceIOCollection);
			RegisterContextSensitivitySwitches(deviceIOCollection);
			RegisterAnalogueInputModeHandlers();
			OrderIconAndAddCommand(deviceIOCollection);
			// Unset macros are dropped; the same array is then applied to both the capture and the
			// playback section domains.
			var ownershipMacros = new OwnershipMacroDeviceParameter[] {firstOwnershipMacro,secondOwnershipMacro,thirdOwnershipMacro}.WhereNotNull().ToArray();
			PaneOptionsDriveConverter.OrderResource(this, ownershipMacros, DomainId.CaptureSectionDomain);
			PaneOptionsDriveConverter.OrderResource(this, ownershipMacros, DomainId.PlaybackSectionDomain);
			// Base handling runs last, once every combined control has its switches.
			base.HandleBuiltAndRegisteredIO();
		}
		
		/// <summary>
		/// Creates and initializes all of the device parameters registered with driver instance.
		/// </summary>
		protected override void BuildIOParameters()
        {
            // The collection is cached before the base build runs and is reused later by the
            // switch registration and the recalibrate handlers.
            deviceIOCollection = GetDeviceIOCollection(SubHostId.DeviceBoardA);
			base.BuildIOParameters();
        }

		/// <summary>
		/// Takes a snapshot of the AudioDeviceDriverBase-derived parameters of the object.
		/// </summary>
		public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            // Copied to a local so the null check and the call use the same reference; null means
            // no parameters exist yet, which yields a null snapshot.
            var snapshotParameters = parameterCollection;
            if (snapshotParameters == null)
                return null;
			return snapshotParameters.TakeSnapshotOfParameters();
        }

		/// <summary>
		/// Applies the snapshot to the device parameters.
		/// </summary>
		protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            var snapshotParameters = parameterCollection;
            if (snapshotParameters == null)
                return;
			// Parameters are applied in snapshot-recall order rather than collection order.
			snapshotParameters.OrderForSnapshotRecall().ApplySnapshot(snapshot);
        }

		/// <summary>
		/// Allocate the device parameter objects.
		/// </summary>
		/// <param name="netHost">parent object for the AudioDeviceDriverBase Dante parameters</param>
        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);
            // Null entries in the list are skipped, so optional parameters can be left unset.
            foreach (var parameter in deviceParameters.WhereNotNull())
            {
                AttachParameter(parameter);
            }
        }

	    protected override LocalOwnershipStateDeviceParameter GenerateMethodAndAddCommand()
	    {
		    return localOwnershipParameter;
	    }

	    #region Capture/playback toggle

	    public void ViewDialogAndAddCommand(DeviceIOCollection ioCollection)
	    {
		    PriroraAssert.Assert(ioCollection != null);
		    foreach (var current in ioCollection.Inputs.Cast<PartitionTypeDriveConverter>())
			    current.FindProjectAndAddCommand(captureSelectParameter);
	    }

	    #endregion

		#region Input/Output context sensitivity toggling

	    private void RegisterContextSensitivitySwitches(DeviceIOCollection ioCollection)
	    {
		    PriroraAssert.Assert(ioCollection != null);

		    // The same flattened switch array feeds both combined controls, so clear-attention and
		    // context sensitivity always cover the same inputs.
		    var array = Enumerables.Flatten(ioCollection.Inputs.Cast<PartitionTypeDriveConverter>().Select(input => input.SortPaneAndAddCommand)).ToArray();
		    clearAllAttentionParameter.RegisterSwitchParameters(array);
		    contextSensitivityParameter.RegisterSwitchParameters(array);
	    }

		/// <summary>
		/// Keeps the recalibrate-all switches up to date whenever an analogue input mode changes.
		/// </summary>
	    private void RegisterAnalogueInputModeHandlers()
		{
			PriroraAssert.Assert(deviceIOCollection != null);

			// Runs once up front so the recalibrate-all switches are filled before any mode change
			// event arrives.
			UpdateRecalibrateAllSwitches();

			var array = Enumerables.Flatten(deviceIOCollection.Inputs.Cast<PartitionTypeDriveConverter>().Select(input => input.SearchDirectoryAndAddCommand)).ToArray();
			foreach (var inputModeParameter in array)
			{
				// Handlers are added on every call; calling this twice would run each update twice
				// per change.
				inputModeParameter.ValueUpdated += HandleAnalogueInputModeUpdated;
			}
		}

		private void HandleAnalogueInputModeUpdated(object sender, EventArgs e)
		{
			UpdateRecalibrateAllSwitches();
		}

		/// <summary>
		/// The switch set is rebuilt from scratch each time, because the set of switches an input
		/// exposes can change with its analogue input mode.
		/// </summary>
		private void UpdateRecalibrateAllSwitches()
		{
			var array = Enumerables.Flatten(deviceIOCollection.Inputs.Cast<PartitionTypeDriveConverter>().Select(input => input.CloneProcessAndAddCommand)).ToArray();
			// Deregistering first prevents duplicates from piling up across repeated updates.
			recalibrateAllParameter.DeregisterAllSwitchParameters();
			recalibrateAllParameter.RegisterSwitchParameters(array);
		}

	    #endregion

	    #region Mic Pad

	    public void OrderIconAndAddCommand(DeviceIOCollection ioCollection)
	    {
		    // Input pad switches and output overload flags are combined, so this one control
		    // reflects both inputs and outputs.
		    var array = Enumerables.Flatten<BoolDeviceParameter<bool>>(ioCollection.Inputs.Cast<PartitionTypeDriveConverter>().SelectMany(input => input.EnableProjectAndAddCommand), ioCollection.Outputs.Cast<DockingPaneQueueDriveConverter>().Select(output => output.SignalOverloadFlagParameter)).ToArray();
		    micPadParameter.RegisterSwitchParameters(array);
	    }

	    #endregion

	    /// <summary>
	    /// Extends ActivatorStreamDeviceDriver (paired/multiple device device constructor interface) to construct instance of the device driver.
	    /// </summary>
	    internal sealed class PaneSiteDriveConverter : ActivatorStreamDriveConverter<DirectoryCollectionDriveConverter>
	    {
		    internal PaneSiteDriveConverter(SB_16_12_A_DeviceClassification host)
			    : base(host) {}

		    protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		    {
				return new DirectoryCollectionDriveConverter(host, indexOnHost);
			}
		}

	    /// <summary>
		/// Detaches from the sample rate handler and frees all resources used by the instance.
	    /// </summary>
		/// <param name="disposing">True indicates that Dispose is being called by client code and all members should be cleaned up.
		/// <para/>False indicates that Dispose is being called from the finalizer, and all managed members would be invalid.</param>
		protected override void Dispose(bool disposing)
		{
			// The base dispose runs even if unhooking throws.
			try
			{
				// The event is only unhooked when disposing; from a finalizer the handler may
				// already be invalid.
				if (disposing && sampleRateHandler != null)
				{
					sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
					sampleRateHandler = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
    }
}
