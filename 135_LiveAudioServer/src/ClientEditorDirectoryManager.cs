/*
 * Provides the MADI generic-control family controller around one Dante expansion MADI driver,
 * exported as a shared global controller. The constructor hooks the driver's fitted and active
 * events. FinishInit then adds the Dante-fitted and interop-mode hooks, connects the SrcIn and
 * recorder toolboxes, and sets the initial connection status, active state and sub-host state.
 * After that, each event handler recomputes its part of that state through the Update methods, and
 * Dante fitting changes also re-run the path helper's batch build.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// Implements <see cref="BulkIOFamilyController"/> to provide the MADI GenericControl for the root device.
	/// </summary>
	[Export(typeof(GlobalController))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ClientEditorDirectoryManager : BulkIOFamilyController
	{
		/// <summary>
		/// The base range comes from the driver's resources provider, which must implement
		/// IProvidesDualDomainMadiResources; otherwise the cast throws InvalidCastException before
		/// any event is hooked.
		/// </summary>
		[ImportingConstructor]
		private ClientEditorDirectoryManager(DanteExpansionMadiDriver madiDriver,
												 IProvidesInteropMode interopModeProvider,
												 FileProviderDirectoryManager recorderConfigurator,
												 VectorDirectoryManager srcInFunctionCreator,
												 PathHelperDirectoryManager pathHelperManager)
			: base(((IProvidesDualDomainMadiResources)madiDriver.MadiResourcesProvider)
					   .MadiIoRange)
		{
			madiDriver.IsActiveChanged += OnIsActiveChanged;
			madiDriver.IsFittedChanged += OnIsFittedChanged;

			this.recorderConfigurator = recorderConfigurator;
			this.srcInFunctionCreator = srcInFunctionCreator;
			this.pathHelperManager = pathHelperManager;

			this.madiDriver = madiDriver;
			this.interopModeProvider = interopModeProvider;
		}

		private bool IsDanteConnected
		{
			get
			{
				// Off a console, real or pretended, Dante counts as connected; on one it follows
				// DanteIsFitted, so a console without Dante fitted passes false to
				// SetConnectionStatus(0, ...).
				return (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) ||
					   AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted;
			}
		}

		private bool ShouldBeActive
		{
			// Interop mode keeps the driver active even when no hardware is fitted.
			get { return PortRangeDriver.IsFitted || interopModeProvider.InInteropMode; }
		}

		protected override AssignerRegularity Regularity
		{
			get { return AssignerRegularity.APPLICATION; }
		}

		public override int NumMadiPortsPerRange
		{
			get { return 1; }
		}

		protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
		{
			return new MadiPortRangeDriver[] {madiDriver};
		}

		protected override MadiPortRangeController[] GetMadiPortRangeControllers(
			MadiPortRangeDriver[] madiPortRangeDrivers)
		{
			// Builds one controller per driver, each without a device manager.
			return
				madiPortRangeDrivers.Select(
					driver => new MadiPortRangeController(driver, (DeviceManager)null)).
					ToArray();
		}

		private MadiPortRangeDriver PortRangeDriver
		{
			get { return madiDriver; }
		}

		private NetworkStatus SubHostNetworkStatus
		{
			get
			{
				// Example: a driver that is active but not fitted gives DISCONNECTED on a console
				// and CONNECTED elsewhere, and an inactive driver always gives DISCONNECTED.
				bool flag = PortRangeDriver.IsActive;

				if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
					flag &= PortRangeDriver.IsFitted;

				return !flag ? NetworkStatus.DISCONNECTED : NetworkStatus.CONNECTED;
			}
		}

		private void UpdateSubHost()
		{
			SubHost subHost = SubHost;
			// IsConnected tracks activity alone, while NetStatus also requires fitting on a
			// console, so the two can disagree.
			subHost.IsConnected = PortRangeDriver.IsActive;
			subHost.NetStatus = SubHostNetworkStatus;
		}

		private void UpdateConnectionStatus()
		{
			SetConnectionStatus(0, IsDanteConnected);
		}

		private void UpdateIsActive()
		{
			PortRangeDriver.IsActive = ShouldBeActive;
		}

		private void OnDanteIsFittedChanged(object sender, System.EventArgs e)
		{
			UpdateConnectionStatus();
			pathHelperManager.BatchBuildServer();
		}

		private void OnInteropModeChanged(object sender, System.EventArgs e)
		{
			UpdateIsActive();
		}

		private void OnIsFittedChanged(object sender, System.EventArgs e)
		{
			UpdateIsActive();
			UpdateSubHost();
		}

		private void OnIsActiveChanged(object sender, System.EventArgs e)
		{
			UpdateSubHost();
		}

		protected override void FinishInit()
		{
			base.FinishInit();

			// The Dante and interop hooks are attached before the initial Update calls, so a
			// change arriving after this point is still handled.
			AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;

			srcInFunctionCreator.ConnectToolbox();

			interopModeProvider.InteropModeChanged += OnInteropModeChanged;

			UpdateConnectionStatus();
			UpdateIsActive();
			UpdateSubHost();

			// The recorder toolbox and batch build run last, after the active and sub-host state
			// have been set.
			recorderConfigurator.ConnectToolbox();
			pathHelperManager.BatchBuildServer();
		}

		// Fields
		private readonly DanteExpansionMadiDriver madiDriver;
		private readonly IProvidesInteropMode interopModeProvider;
		private readonly FileProviderDirectoryManager recorderConfigurator;
		private readonly VectorDirectoryManager srcInFunctionCreator;
		private readonly PathHelperDirectoryManager pathHelperManager;
	}
}
