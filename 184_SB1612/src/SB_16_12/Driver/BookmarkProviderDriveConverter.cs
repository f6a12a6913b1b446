/*
 * Driver for the SB 16.12 B device, built for a given host and host index by the nested
 * NodeTableDriveConverter factory. Once the base class has built and registered the IO,
 * HandleBuiltAndRegisteredIO takes the DeviceBoardA input collection and hands it to three
 * helpers. One helper gives each input the shared capture-select parameter. The other two gather
 * each input's context-sensitivity and mic-pad switches into the matching logical-OR parameters.
 * AttachDeviceParameters attaches the device's own parameters after the base ones, and the two
 * trace sources are static, so every instance shares them.
 */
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
	/// Implements the SB 16.12 B device driver.
	/// </summary>
	[SB_16_12_Specification(
		16, 
		0,
		0, 
		0,
		0,
		0,
		0,
		ImplementsRenraTroProtocol = true)]
	[DeviceContracts]
	[DeviceClassification(@"SB 16.12 B", false)]
    internal sealed class BookmarkProviderDriveConverter : RegistryDriveConverter
    {
	    /// <summary>
	    /// Each non-null entry is attached by AttachDeviceParameters after the base class has
	    /// attached its own parameters.
	    /// </summary>
	    private List<DeviceParameter> deviceParameters;
	    private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
	    /// <summary>
	    /// Receives every input's context-sensitivity switches as one flattened array in
	    /// RegisterContextSensitivitySwitches.
	    /// </summary>
	    private LogicalOrDeviceParameter contextSensitivityParameter;
	    /// <summary>
	    /// Receives every input's mic-pad switches as one flattened array in
	    /// OrderIconAndAddCommand.
	    /// </summary>
	    private LogicalOrDeviceParameter micPadParameter;
	    /// <summary>
	    /// LocalOwnershipParameter and GenerateMethodAndAddCommand both return this field, so both
	    /// hand out the same instance.
	    /// </summary>
	    private LocalOwnershipStateDeviceParameter localOwnershipParameter;
	    /// <summary>
	    /// ViewDialogAndAddCommand passes this same instance to every input.
	    /// </summary>
	    private IntDeviceParameter captureSelectParameter;

        /// <summary>
        /// Creates an SB 16.12 B device driver
        /// </summary>
        public BookmarkProviderDriveConverter(
			IHostsDevices host,
			ushort indexOnHost)
			: base(host, indexOnHost)
        {}

	    /// <summary>
		/// Extends ActivatorStreamDeviceDriver (paired/multiple device device constructor interface) to construct instance of the device driver.
		/// </summary>
	    internal sealed class NodeTableDriveConverter : ActivatorStreamDriveConverter<BookmarkProviderDriveConverter>
	    {
		    internal NodeTableDriveConverter(SB_16_12_B_DeviceClassification classification)
			    : base(classification) {}

		    /// <summary>
		    /// Called by the base factory to create one driver for the given host index.
		    /// </summary>
		    protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		    {
				return new BookmarkProviderDriveConverter(host, indexOnHost);
			}
		}

	    /// <summary>
	    /// Static, so all instances of this driver write errors and warnings to one source.
	    /// </summary>
	    private static readonly SeverityTraceSource trace = new SeverityTraceSource(@"SB_16_12.Driver.SB_16_12_B_DeviceDriver");
	    /// <summary>
	    /// Built with SourceLevels.Information, so it passes informational messages as well as more
	    /// severe ones.
	    /// </summary>
	    private static readonly SeverityTraceSource traceInfo = new SeverityTraceSource(@"SB_16_12.Driver.SB_16_12_B_DeviceDriver(info)", SourceLevels.Information);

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
		    get { return @"SB_16_12.DeviceB."; }
	    }

	    /// <summary>
	    /// Gets an instance of the local ownership state parameter for this device.
	    /// </summary>
	    /// <remarks>May be a new or shared instance of LocalOwnershipStateDeviceParameter.</remarks>
	    protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
	    {
		    get { return localOwnershipParameter; }
	    }

	    protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
	    {
		    return new NodeLoaderDriveConverter();
	    }

	    public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return null;
		}

	    /// <summary>
	    /// The three registrations run before the base call, so the switches are already wired when
	    /// the base handling runs.
	    /// </summary>
	    protected override void HandleBuiltAndRegisteredIO()
		{
			// Only DeviceBoardA's IO is wired here. The same collection is passed to all three
			// helpers, and each asserts that it is non-null.
			var ioCollection = GetDeviceIOCollection(SubHostId.DeviceBoardA);
			ViewDialogAndAddCommand(ioCollection);
			RegisterContextSensitivitySwitches(ioCollection);
			OrderIconAndAddCommand(ioCollection);
			base.HandleBuiltAndRegisteredIO();
		}

		/// <summary>
		/// Allocate the device parameter objects.
		/// </summary>
		/// <param name="netHost">parent object for the AudioDeviceDriverBase Dante parameters</param>
        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);
            // WhereNotNull skips empty slots in the list, so unset parameters are not attached.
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
		    // LINQ Cast throws InvalidCastException when it reaches an input that is not a
		    // PaneLayoutDriveConverter, so every input must be of that type.
		    foreach (var current in ioCollection.Inputs.Cast<PaneLayoutDriveConverter>())
			    current.FindProjectAndAddCommand(captureSelectParameter);
	    }

	    #endregion

	    #region Input/Output context sensitivity toggling

	    private void RegisterContextSensitivitySwitches(DeviceIOCollection ioCollection)
	    {
		    PriroraAssert.Assert(ioCollection != null);

		    // Each input contributes a sequence of switches, and Flatten joins them in input
		    // order; for example, two inputs with two switches each give a four-element array.
		    var array = Enumerables.Flatten(ioCollection.Inputs.Cast<PaneLayoutDriveConverter>().Select(input => input.SortPaneAndAddCommand)).ToArray();
		    contextSensitivityParameter.RegisterSwitchParameters(array);
	    }

	    #endregion

	    #region Mic Pad

	    public void OrderIconAndAddCommand(DeviceIOCollection ioCollection)
	    {
		    PriroraAssert.Assert(ioCollection != null);

		    // SelectMany flattens the per-input mic-pad switches into one array in input order,
		    // like the Flatten call in RegisterContextSensitivitySwitches.
		    var array = ioCollection.Inputs.Cast<PaneLayoutDriveConverter>().SelectMany(input => input.EnableProjectAndAddCommand).ToArray();
		    // The array holds every input's switches, so the logical-OR parameter covers all
		    // inputs of the board.
		    micPadParameter.RegisterSwitchParameters(array);
	    }

	    #endregion
    }
}
