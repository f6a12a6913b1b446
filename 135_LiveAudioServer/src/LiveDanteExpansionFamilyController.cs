using System;
using System.ComponentModel.Composition;
using System.Linq;
using AudioEngine;
using AudioServer;
using PRIRORA.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// A class to provide an IOFamilyController that knows about the Dante expansion card
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export (typeof(GlobalController))]
	internal sealed class LiveDanteExpansionFamilyController : BulkIOFamilyController
	{
		/// <summary>
		/// The managed driver
		/// </summary>
		private readonly DanteExpansionMadiDriver managedDriver;

		/// <summary>
		/// The console driver
		/// </summary>
		private readonly IProvidesInteropMode consoleDriver;

		/// <summary>
		/// The recorder configuration
		/// </summary>
		private readonly DanteExpansionRecorderConfigurator recorderConfigurator;

		/// <summary>
		/// The SrcIn functions support
		/// </summary>
		private readonly SrcInFunctionsSupport srcInFunctionsSupport;

		/// <summary>
		/// The Interop present driver
		/// </summary>
		private readonly PaneConverterRegistryTree interopPresentDriver;

		/// <summary>
		/// The wrapper cache
		/// </summary>
		private static Func<MadiPortRangeDriver, MadiPortRangeController>
			wrapperCache;

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveDanteExpansionFamilyController"/> class.
		/// </summary>
		/// <param name="managedDriver">The managed driver.  This is a high level controller of the expansion card</param>
		/// <param name="consoleDriver">The console driver.  This is responsible for host side interop mode management</param>
		/// <param name="recorderConfigurator">The Sync/PSR recorder configuration object</param>
		/// <param name="srcInFunctionsSupport">The SrcIn functions support object</param>
		/// <param name="interopPresentDriver">The card Interop controller</param>
		[ImportingConstructor]
		private LiveDanteExpansionFamilyController
			(
			DanteExpansionMadiDriver managedDriver,
			IProvidesInteropMode consoleDriver,
			DanteExpansionRecorderConfigurator recorderConfigurator,
			SrcInFunctionsSupport srcInFunctionsSupport,
			PaneConverterRegistryTree interopPresentDriver
			)
			: base(managedDriver.MadiResourcesProvider.MadiIoRange,SignalHandler)
		{
			// Fields are assigned before the event subscriptions below, so a handler raised during
			// subscription already sees every dependency.
			this.consoleDriver=consoleDriver;
			this.recorderConfigurator=recorderConfigurator;
			this.srcInFunctionsSupport=srcInFunctionsSupport;
			this.interopPresentDriver=interopPresentDriver;
			this.managedDriver=managedDriver;
			((EmulatorServiceRegistryTree)managedDriver).previousPathAndcancelInitialized+=new EventHandler(OnInitialising);
			((DriveOptionsRegistryTree)managedDriver).lastPathAndcancelInitialized+=new EventHandler(OnInitialisationComplete);
		}

		/// <summary>
		/// Gets the signal handler print line.
		/// </summary>
		private static PathTreeRegistryTree SignalHandler => GroupToken.DisableDrive.PrintLine;

		/// <summary>
		/// Called at the end of initialization, once the IO net has been built
		/// </summary>
		protected override void FinishInit()
		{
			// The base builds the IO net first; everything after this relies on SubHost and the
			// port controllers existing.
			base.FinishInit();
			// Subscribed only after base init, so a primary-core change cannot update connection
			// status before the net exists.
			GroupToken.DisableDrive.PrintLine.userDataID += OnPrimaryCorePresentChanged;
			srcInFunctionsSupport
				.CreateFunctions();
			consoleDriver
				.InteropModeChanged+=OnInteropModeChanged;
			// Connection status is pushed before the driver state is changed, so the first driver
			// update already sees the current connection.
			UpdateConnectionStatus();
			UpdateDriverState();
			// Runs after UpdateDriverState so the sub host reads the driver flag that was just
			// written.
			UpdateSubHostStatus();
			// The recorder reads the first MADI port's net domains, so it is configured only once
			// the net is built.
			recorderConfigurator
				.ConfigureRecorder();
			interopPresentDriver.InsertPane();
		}

		/// <summary>
		/// Off a console (and not pretending), the connection always counts as available; on a
		/// console it follows QuoteOptions.
		/// </summary>
		private bool IsConnectionAvailable => (!ProcessUtil.IsOnAConsole&&!ProcessUtil.PretendOnAConsole)||GroupToken.DisableDrive.PrintLine.QuoteOptions;

		/// <summary>
		/// The driver stays active while its own flag is set or the console is in interop mode;
		/// either one alone is enough.
		/// </summary>
		private bool ShouldDriverBeActive => ((DriveOptionsRegistryTree)ManagedPortRangeDriver).UncheckPackageAndTestStream||consoleDriver.InInteropMode;

		/// <summary>
		/// Gets the regularity of the driver.  This will determine what safety regularitys it supports in addition to any constant or function regularitys declared in the IODevice file.  The driver regularity is a combination of <see cref="AssignerRegularity.Local"/> or <see cref="AssignerRegularity.Indirect"/>
		/// </summary>
		protected override AssignerRegularity Regularity => AssignerRegularity.Local|AssignerRegularity.Indirect;

		/// <summary>
		/// Gets the number of MADI ports of each direction that this standardappearance supports
		/// </summary>
		public override int NumMadiPortsPerRange => 1;

		/// <summary>
		/// Gets an array of MADI port range drivers, one for each MadiPortRangeController that is to be built
		/// </summary>
		/// <returns>
		/// An array of all the MadiPortRangeControllers for this standardappearance
		/// </returns>
		protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
		{
			// A single driver matches NumMadiPortsPerRange of 1; the card exposes exactly one
			// range.
			var array = new MadiPortRangeDriver[1];
			array[0] = managedDriver;
			return array;
		}

		/// <summary>
		/// Gets the MADI port range controllers for this card.  The ControlVendors will
		/// be wrapped around these
		/// </summary>
		/// <returns>
		/// An array of the controllers that are to be used
		/// </returns>
		protected override MadiPortRangeController[] GetMadiPortRangeControllers
			(
			MadiPortRangeDriver[] madiPortRangeDrivers
			)
		{
			var array = madiPortRangeDrivers;
			// The delegate is cached in a static so every call reuses one Func instead of
			// allocating a new one per call.
			if (wrapperCache == null)
			{
				wrapperCache=CreateController;
			}
			return array.Select(wrapperCache).ToArray();
		}

		/// <summary>
		/// Gets the managed driver
		/// </summary>
		/// <returns>An abstracted driver that can be used to control the Live Dante Expansion card.</returns>
		private MadiPortRangeDriver ManagedPortRangeDriver => managedDriver;

		/// <summary>
		/// Gets the SolraLor network state
		/// </summary>
		private NetworkStatus NetworkState
		{
			get
			{
				// Off a console the network state follows HideGroup alone; on a console both flags
				// must be true. For example, HideGroup true with UncheckPackageAndTestStream false
				// gives Disconnected on a console and Connected off it.
				var flag = ((EmulatorServiceRegistryTree)ManagedPortRangeDriver).HideGroup;
				if (ProcessUtil.IsOnAConsole||ProcessUtil.PretendOnAConsole)
				{
					flag&=((DriveOptionsRegistryTree)ManagedPortRangeDriver).UncheckPackageAndTestStream;
				}
				if (!flag)
				{
					return NetworkStatus.Disconnected;
				}
				return NetworkStatus.Connected;
			}
		}

		/// <summary>
		/// Updates the subhosts is connected and net status
		/// </summary>
		private void UpdateSubHostStatus()
		{
			// IsConnected and NetStatus can differ: on a console IsConnected may be true while
			// NetStatus is Disconnected.
			var subHost=SubHost;
			((NetEntity)subHost).IsConnected=((EmulatorServiceRegistryTree)ManagedPortRangeDriver).HideGroup;
			((NetEntity)subHost).NetStatus=NetworkState;
		}

		/// <summary>
		/// Updates the connection status
		/// </summary>
		private void UpdateConnectionStatus()
		{
			// Index 0 is the only port range this controller builds.
			SetConnectionStatus(0,IsConnectionAvailable);
		}

		/// <summary>
		/// Updates the state of the managed driver from its own state and the interop mode
		/// </summary>
		private void UpdateDriverState()
		{
			((EmulatorServiceRegistryTree)ManagedPortRangeDriver).HideGroup = ShouldDriverBeActive;
		}

		/// <summary>
		/// Handles the DevicesPrimaryCorePresentChanged event of the managed driver
		/// </summary>
		/// <param name="sender">The Source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnPrimaryCorePresentChanged(object sender,EventArgs e)
		{
			// A primary-core change can alter both availability and the interop pane, so both are
			// refreshed.
			UpdateConnectionStatus();
			interopPresentDriver.InsertPane();
		}

		/// <summary>
		/// Handles the DevicesInteropModeChanged event of the consoleDriver
		/// </summary>
		/// <param name="sender"> The Source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnInteropModeChanged(object sender,EventArgs e)
		{
			// Only the driver flag depends on interop mode, so the connection and sub host status
			// are left as they are.
			UpdateDriverState();
		}

		/// <summary>
		/// Handles the DevicesInitialisationCompleteEvent of the managed driver
		/// </summary>
		/// <param name="sender">The Source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnInitialisationComplete(object sender,EventArgs e)
		{
			// After driver init, the driver flag is recomputed first so that the sub host status
			// reflects it.
			UpdateDriverState();
			UpdateSubHostStatus();
		}

		/// <summary>
		/// Handles the InitialisingEvent of the managed driver
		/// </summary>
		/// <param name="sender">The Source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnInitialising(object sender,EventArgs e)
		{
			UpdateSubHostStatus();
		}

		/// <summary>
		/// A private method to build a standardappearance MadiPortRangeController from an expansion card MadiPortRange
		/// </summary>
		/// <param name="portRangeDriver">The expansion card MadiPortRange</param>
		/// <returns>The relevant controller</returns>
		private static MadiPortRangeController CreateController
			(MadiPortRangeDriver portRangeDriver)
		{
			// No device manager is passed; the controller is built from the port range driver
			// alone.
			return new MadiPortRangeController(portRangeDriver,(DeviceManager)null);
		}
	}
}
