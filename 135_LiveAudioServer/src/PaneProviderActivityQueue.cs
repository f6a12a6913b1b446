using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using CreationPolicy = System.ComponentModel.Composition.CreationPolicy;

namespace LiveAudioServer
{
	[Export]
	[Export(typeof(GlobalController))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class PaneProviderActivityQueue : BulkIOFamilyController
	{
		private readonly DanteExpansionMadiDriver _danteExpansionMadiDriver;
		private readonly IProvidesInteropMode _interopModeProvider;
		private readonly DanteExpansionRecorderConfiguration _danteExpansionRecorderConfiguration;

		/// <summary>
		/// The resources provider is cast to IProvidesDualDomainMadiResources, and this throws if
		/// it does not implement that interface. The driver's events are subscribed before
		/// FinishInit runs.
		/// </summary>
		[ImportingConstructor]
		private PaneProviderActivityQueue(DanteExpansionMadiDriver danteExpansionMadiDriver, IProvidesInteropMode interopModeProvider)
			: base(((IProvidesDualDomainMadiResources)danteExpansionMadiDriver.MadiResourcesProvider).MadiIoRange, SubHostLookup.Instance)
		{
			this._interopModeProvider = interopModeProvider;
			this._danteExpansionMadiDriver = danteExpansionMadiDriver;
			this._danteExpansionRecorderConfiguration = new DanteExpansionRecorderConfiguration();

			danteExpansionMadiDriver.IsActiveChanged += this.OnMadiDriverIsActiveChanged;
			danteExpansionMadiDriver.IsFittedChanged += this.OnMadiDriverIsFittedChanged;
		}

		/// <summary>
		/// Handles the MADI port range for the Live Dante Expansion. It builds one range controller
		/// for the single imported MADI driver. It marks the driver active when the driver is
		/// fitted or interop mode is on. It mirrors the driver's active and fitted state into the
		/// sub-host's connection and network status, and reports Dante connection on index 0.
		/// FinishInit must run first: it subscribes to the Dante and interop events, sets the
		/// initial states, and configures the expansion recorder from the first MADI port's net
		/// domains.
		/// </summary>
		protected override void FinishInit()
		{
			base.FinishInit();

			AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += this.OnDanteIsFittedChanged;
			this.CreateSrcInFunction();
			this._interopModeProvider.InteropModeChanged += this.OnInteropModeChanged;

			// UpdateIsActive runs before UpdateSubHostStatus because the sub-host status reads the
			// driver's IsActive.
			this.UpdateConnectionStatus();
			this.UpdateIsActive();
			this.UpdateSubHostStatus();

			// Get DSP 1 MADI port driver from the (only) MADI port range.
			var mainDspCorePrimaryMadiPortDriver = this._danteExpansionMadiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;
			PriroraAssert.Assert(mainDspCorePrimaryMadiPortDriver != null, "mainDspCorePrimaryMadiPortDriver is null.");

			DanteExpansionRecorderConfiguration.ConfigureDanteExpansionRecorder(mainDspCorePrimaryMadiPortDriver.MadiPortNetDomains);
		}

		public DanteExpansionRecorderConfiguration DanteExpansionRecorderConfiguration
		{
			get { return this._danteExpansionRecorderConfiguration; }
		}

		private bool IsDanteConnected
		{
			// Off a console, unless a console is simulated, Dante always counts as connected.
			// Otherwise it follows DanteIsFitted.
			get { return (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole == false && PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole == false) || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted; }
		}

		private bool ShouldBeActive
		{
			get { return this.MadiDriver.IsFitted || this._interopModeProvider.InInteropMode; }
		}

		protected override AssignerRegularity Regularity
		{
			get { return AssignerRegularity.LiveDanteExpansion; }
		}

		public override int NumMadiPortsPerRange
		{
			get { return 1; }
		}

		protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
		{
			return new MadiPortRangeDriver[] {_danteExpansionMadiDriver};
		}

		protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
		{
			return madiPortRangeDrivers.Select(madiPortRangeDriver => new MadiPortRangeController(madiPortRangeDriver)).ToArray();
		}

		private MadiPortRangeDriver MadiDriver
		{
			get { return this._danteExpansionMadiDriver; }
		}
		private NetworkStatus MadiNetStatus
		{
			get
			{
				// Off a console, active alone gives Normal. On a console, or when one is
				// simulated, the driver must be both active and fitted; for example, active but
				// not fitted gives Offline.
				var result = this.MadiDriver.IsActive;

				if (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole || PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole)
					result &= this.MadiDriver.IsFitted;

				if (!result)
					return NetworkStatus.Offline;
				return NetworkStatus.Normal;
			}
		}

		private void CreateSrcInFunction()
		{
			// Creates an SrcIn function for the Live Dante Expansion regularity, with that
			// regularity's minimum index, bound to the Dante Brooklyn SRC controller.
			var dummy = new SrcInFunction(new FunctionId("SrcIn", AssignerRegularity.LiveDanteExpansion, AssignerRegularityHelper.Min(AssignerRegularity.LiveDanteExpansion)), AudioEngine.Instance.DanteBrooklynSrcController);
		}

		private void UpdateSubHostStatus()
		{
			var danteExpansionSubHost = this.SubHost;

			danteExpansionSubHost.IsConnected = this.MadiDriver.IsActive;
			danteExpansionSubHost.NetStatus = this.MadiNetStatus;
		}

		private void UpdateConnectionStatus()
		{
			this.SetConnectionStatus(0, this.IsDanteConnected);
		}

		private void UpdateIsActive()
		{
			this.MadiDriver.IsActive = this.ShouldBeActive;
		}

		private void OnDanteIsFittedChanged(object sender, EventArgs e)
		{
			this.UpdateConnectionStatus();
		}

		private void OnInteropModeChanged(object sender, EventArgs e)
		{
			this.UpdateIsActive();
		}

		/// <summary>
		/// A fitted change can change ShouldBeActive, so the active flag is updated before the
		/// sub-host status is refreshed.
		/// </summary>
		private void OnMadiDriverIsFittedChanged(object sender, EventArgs e)
		{
			this.UpdateIsActive();
			this.UpdateSubHostStatus();
		}

		private void OnMadiDriverIsActiveChanged(object sender, EventArgs e)
		{
			this.UpdateSubHostStatus();
		}
	}
}
