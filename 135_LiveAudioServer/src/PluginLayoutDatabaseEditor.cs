/*
 * Bulk IO family controller for a single DanteExpansionMadiDriver. The base gets the IO range of
 * the driver's resources provider, which must implement IProvidesDualDomainMadiResources or the
 * cast throws. The constructor subscribes to the driver's events. FinishInit adds the Dante-fitted
 * and interop-mode subscriptions, creates the SRC function, computes connection, activity and
 * sub-host state, and then configures the recorder. Activity follows IsFitted or interop mode, and
 * sub-host status follows activity.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(GlobalController))]
	internal sealed class PluginLayoutDatabaseEditor : BulkIOFamilyController
	{
		private readonly DanteExpansionMadiDriver madiDriver;
		private readonly IProvidesInteropMode interopModeProvider;
		private readonly StreamSetDatabaseEditor recorderConfigurator;
		private readonly NetworkProviderDatabaseEditor srcFunctionCreator;
		private readonly BitmapTypeDatabaseEditor bitmapTypeEditor;

		[ImportingConstructor]
		private PluginLayoutDatabaseEditor(
			DanteExpansionMadiDriver madiDriver,
			IProvidesInteropMode interopModeProvider,
			StreamSetDatabaseEditor recorderConfigurator,
			NetworkProviderDatabaseEditor srcFunctionCreator,
			BitmapTypeDatabaseEditor bitmapTypeEditor) :
			base(((IProvidesDualDomainMadiResources) madiDriver.MadiResourcesProvider).MadiIoRange)
		{
			this.interopModeProvider = interopModeProvider;
			this.recorderConfigurator = recorderConfigurator;
			this.srcFunctionCreator = srcFunctionCreator;
			this.bitmapTypeEditor = bitmapTypeEditor;
			this.madiDriver = madiDriver;

			madiDriver.IsActiveChanged += OnIsActiveChanged;
			madiDriver.IsFittedChanged += OnIsFittedChanged;
		}

		protected override void FinishInit()
		{
			base.FinishInit();

			AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;
			srcFunctionCreator.EnableQueue();

			interopModeProvider.InteropModeChanged += OnInteropModeChanged;

			// UpdateIsActive runs before UpdateSubHostStatus, so the sub-host sees the freshly
			// computed activity.
			UpdateConnectionStatus();
			UpdateIsActive();
			UpdateSubHostStatus();

			recorderConfigurator.EnableQueue();
			bitmapTypeEditor.JoinCondition();
		}

		private bool IsDanteConnected
		{
			// && binds tighter than ||. Off a console and without pretending, this is always true;
			// on a console it equals DanteIsFitted, so it is false while Dante is not fitted.
			get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted; }
		}

		private bool ShouldBeActive
		{
			get { return MadiDriver.IsFitted || interopModeProvider.InInteropMode; }
		}

		protected override AssignerRegularity Regularity
		{
			get { return AssignerRegularity.AudioServer; }
		}

		public override int NumMadiPortsPerRange
		{
			get { return 1; }
		}

		protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
		{
			return new MadiPortRangeDriver[] {madiDriver};
		}

		protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
		{
			// Builds one controller per driver, each with a null second argument.
			return madiPortRangeDrivers.Select(driver => new MadiPortRangeController(driver, null)).ToArray();
		}

		private MadiPortRangeDriver MadiDriver
		{
			get { return madiDriver; }
		}

		private NetworkStatus CurrentNetworkStatus
		{
			get
			{
				var isUp = MadiDriver.IsActive;

				if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
				{
					// On a real or pretended console the driver must also be fitted, so active but
					// unfitted gives NotDetected. Off a console, activity alone decides.
					isUp = isUp && MadiDriver.IsFitted;
				}

				return isUp ? NetworkStatus.Connected : NetworkStatus.NotDetected;
			}
		}

		private void UpdateSubHostStatus()
		{
			var subHost = SubHost;
			subHost.IsConnected = MadiDriver.IsActive;
			subHost.NetStatus = CurrentNetworkStatus;
		}

		private void UpdateConnectionStatus()
		{
			SetConnectionStatus(0, IsDanteConnected);
		}

		private void UpdateIsActive()
		{
			MadiDriver.IsActive = ShouldBeActive;
		}

		private void OnDanteIsFittedChanged(object sender, System.EventArgs e)
		{
			UpdateConnectionStatus();
			// A Dante-fitted change also re-runs JoinCondition, as FinishInit does.
			bitmapTypeEditor.JoinCondition();
		}

		private void OnInteropModeChanged(object sender, System.EventArgs e)
		{
			UpdateIsActive();
		}

		private void OnIsFittedChanged(object sender, System.EventArgs e)
		{
			UpdateIsActive();
			// Sub-host status is refreshed directly because, on a console, CurrentNetworkStatus
			// depends on IsFitted even when IsActive keeps its value.
			UpdateSubHostStatus();
		}

		private void OnIsActiveChanged(object sender, System.EventArgs e)
		{
			UpdateSubHostStatus();
		}
	}
}
