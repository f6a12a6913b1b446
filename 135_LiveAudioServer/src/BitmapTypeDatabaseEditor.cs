/*
 * Works out a restricted MADI channel count from the console and Dante sample rates, and
 * re-evaluates it whenever either rate or the Dante sample-rate converter state changes.
 * BatchBuildMemory gives null when off a console or while the Dante rate is unknown. Otherwise it
 * gives the smaller of the channel counts implied by each rate. JoinCondition, run by all three
 * event handlers, returns early when there is no count and otherwise writes one trace line per
 * primary MADI port driver.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class BitmapTypeDatabaseEditor
	{
		private readonly DanteExpansionMadiDriver
			_driver;

		[ImportingConstructor]
		private BitmapTypeDatabaseEditor(
			DanteExpansionMadiDriver                driver)
		{
			_driver = driver;
			DanteSampleRateStatus.SampleRateChanged += OnDanteSampleRateChanged;
			DanteSrcController.LastInStateAppliedToHardwareChanged += OnLastInStateAppliedToHardwareChanged;
			ConsoleSampleRateStatus.Instance.SampleRateChanged += OnConsoleSampleRateChanged;
		}

		/// <summary>
		/// True only when the process is neither on a console nor pretending to be on one.
		/// </summary>
		private static bool IsNotOnAConsole
		{ get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole; } }

		private static SampleRateStatus DanteSampleRateStatus
		{ get { return AudioEngine.Instance.DanteSampleRatePushHandler; } }

		private static IControlsSrc
			DanteSrcController
		{ get { return AudioEngine.Instance.DanteBrooklynSrcController; } }

		public UInt16?
			BatchBuildMemory
		{
			get
			{
				if (IsNotOnAConsole)
					return null;

				var danteRate = DanteSampleRateStatus.SampleRate;
				if (!danteRate.HasValue)
					return null;

				// ReSharper disable once PossibleInvalidOperationException
				var firstInSampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;

				// Taking the minimum lets the lower channel count of the two rates bound the
				// result. The console rate read just above is assumed to have a value.
				return
					Math.Min (firstInSampleRate.MadiConnectionChannelCount (),
					          danteRate.Value.MadiConnectionChannelCount ());
			}
		}

		public void JoinCondition ()
		{
			if (!BatchBuildMemory.HasValue)
				return;

			foreach (var primaryPortDriver in _driver.PrimaryMadiPortDrivers)
				_driver.Trace.TraceEvent (TraceEventType.Information, TraceId.Nothing, "Imposing restricted channel count on {0}.", primaryPortDriver);
		}

		private void OnLastInStateAppliedToHardwareChanged(Object sender, EventArgs e)
		{
			JoinCondition();
		}

		private void OnDanteSampleRateChanged(Object sender, SampleRateEventArgs e)
		{
			JoinCondition();
		}

		private void OnConsoleSampleRateChanged(Object sender, SampleRateEventArgs e)
		{
			JoinCondition();
		}
	}
}
