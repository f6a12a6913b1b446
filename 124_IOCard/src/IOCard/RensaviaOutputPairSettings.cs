/*
 * Binds three device parameters of one output pair, source enable, clock select and rate select,
 * to a network settings object. Settings reads them, ApplySettings writes the fields marked as
 * set, and each parameter update raises SettingChanged with a single-field object. CreateAOPairs
 * allocates the shared memory words, registers them with the driver and builds one instance per
 * DeviceIO. Each instance owns a ClockRateRelationshipHandler that listens to the source-enable
 * flag: turning it off saves the current clock and rate, forces both to their enum defaults and
 * disables them, while turning it on re-enables them and requests the saved values. Disposing the
 * pair disposes that handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
	internal class RensaviaOutputPairSettings : CardIO<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings>
	{
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IOCard.RensaviaOutputPair");
		private readonly Dictionary<Parameters, DeviceParameter> _parameters;
		private ClockRateRelationshipHandler _clockRateRelationshipHandler;

		private RensaviaOutputPairSettings(int index, DeviceIO device, Dictionary<Parameters, DeviceParameter> parameters)
			: base(index, device, parameters.Values.ToArray())
		{
			_parameters = parameters;
			CreateEventHandlers();
			// Created last because its constructor reads RqrSrcEnable, RqrClockSelect and
			// RqrRateSelect, which need _parameters assigned.
			_clockRateRelationshipHandler = new ClockRateRelationshipHandler(this);
		}

		internal DeviceParameter<bool> RqrSrcEnable									{get {return _parameters[Parameters.enableSRC] as DeviceParameter<bool>;}}
		internal DeviceParameter<bool> RqrClockSelect								{get {return _parameters[Parameters.clockSelect] as DeviceParameter<bool>;}}
		internal DeviceParameter<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> RqrRateSelect	{get {return _parameters[Parameters.rateSelect] as DeviceParameter<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate>;}}

		public override PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings Settings
		{
			get
			{
				if (Disposed)
					return null;

				// The boolean clock parameter is converted with ToClockSelect here; ApplySettings
				// converts the other way with ToBool.
				var newSettings = new PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings
				{
					SrcEnabled = RqrSrcEnable.FormattedValue,
					Clock = RqrClockSelect.FormattedValue.ToClockSelect(),
					RateSelection = RqrRateSelect.FormattedValue,
				};

				Trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, newSettings);

				return newSettings;
			}
		}

		private void CreateEventHandlers()
		{
			RqrSrcEnable.ValueUpdated += EnableSrcUpdated;
			RqrClockSelect.ValueUpdated += ClockSelectUpdated;
			RqrRateSelect.ValueUpdated += RateSelectUpdated;
		}

		public override bool ApplySettings(PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings settings)
		{
			// Start and Stop traces bracket the call, with Stop in finally so it is written on
			// every return path, including the early false returns.
			Trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);

			try
			{

			// Returns false when disposed or given null, and otherwise true, with only fields
			// marked as set being requested.
			if (Disposed)
				return false;

			if (settings == null)
				return false;

			if (settings.FieldIsSet(PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.SrcEnabled))
				RqrSrcEnable.RequestSet(settings.SrcEnabled);

			if (settings.FieldIsSet(PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.Clock))
				RqrClockSelect.RequestSet(settings.Clock.ToBool());

			if (settings.FieldIsSet(PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.RateSelection))
				RqrRateSelect.RequestSet(settings.RateSelection);

			return true;

			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
			}
		}

		public override string ToString()
		{
			return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
				IndexOnCard,
				RqrSrcEnable.FormattedValue,
				RqrClockSelect.FormattedValue,
				RqrRateSelect.FormattedValue);
		}

		/// <summary>
		/// Creates one shared memory word per parameter; the rate word uses CloneWithEnum, matching
		/// the Rate-typed cast in RqrRateSelect.
		/// </summary>
		private static Dictionary<Parameters, WordInMemory> AllocateParameters(CardDriver driver)
		{
			return new Dictionary<Parameters,WordInMemory>
			{
				{ Parameters.enableSRC, (WordInMemory)driver.CloneWithShort(Parameters.enableSRC.ToString(), DataIndexes._enOut, true)},
				{ Parameters.clockSelect, (WordInMemory)driver.CloneWithShort(Parameters.clockSelect.ToString(), DataIndexes._fsOut) },
				{ Parameters.rateSelect, (WordInMemory)driver.CloneWithEnum<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate>(Parameters.rateSelect.ToString(), DataIndexes._enOutDiv)},
			};
		}

		internal static RensaviaOutputPairSettings[] CreateAOPairs(CardDriver driver, DeviceIO[] ws_AOPairs)
		{
			Dictionary<Parameters, WordInMemory> aopLocalParameters = AllocateParameters(driver);

			driver.AddToInternalList(aopLocalParameters.Values);

			// Each DeviceIO's position in ws_AOPairs becomes its index and selects its parameters
			// from the shared words, e.g. position 1 takes DeviceParameters[1] of every word.
			return ws_AOPairs.Select((ws, Index) => new RensaviaOutputPairSettings(Index, ws, aopLocalParameters.CreateParameterList(Index))).ToArray();
		}

		private void EnableSrcUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings {SrcEnabled = e.Value});
		}

		private void ClockSelectUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings {Clock = e.Value.ToClockSelect()});
		}

		private void RateSelectUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> e)
		{
			SettingChanged(new PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings {RateSelection = e.Value});
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The field is copied and cleared so a second Dispose call finds null and
					// skips the handler, and base.Dispose runs in finally even if the handler's
					// Dispose throws.
					var aopRRH = _clockRateRelationshipHandler;

					if (aopRRH != null)
					{
						aopRRH.Dispose();
						_clockRateRelationshipHandler = null;
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private enum Parameters
		{
			enableSRC = 0,
			clockSelect,
			rateSelect,
		}
	}

	internal class ClockRateRelationshipHandler : IDisposable
	{
		/// <summary>
		/// Values forced onto the clock and rate parameters while the source-enable flag is off:
		/// the default of each enum.
		/// </summary>
		public const PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection clockWhenForced = default(PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection);
		public const PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate rateWhenForced = default(PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate);

		private PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection _clockParent;
		private PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate _rateParent;
		private DeviceParameter<bool> _clockSelectionParameter;
		private DeviceParameter<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> _rateParameter;

		public ClockRateRelationshipHandler(RensaviaOutputPairSettings outputSettings)
		{
			var passiveClockAndRateParameter = outputSettings.RqrSrcEnable;
			ClockSelectionParameter = outputSettings.RqrClockSelect;
			RateParameter = outputSettings.RqrRateSelect;

			passiveClockAndRateParameter.ValueUpdated += RemoteHandleChanged;
		}

		private DeviceParameter<bool> ClockSelectionParameter
		{
			get {return _clockSelectionParameter;}
			set {_clockSelectionParameter = value;}
		}

		private DeviceParameter<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> RateParameter
		{
			get {return _rateParameter;}
			set {_rateParameter = value;}
		}

		private void RemoteHandleChanged(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
		{
			RemoteHandleChanged(e.Value);
		}

		private void RemoteHandleChanged(bool trackExternalClock)
		{
			// The parameters are read into locals once; after Dispose they are null, so later
			// events return without touching the device.
			DeviceParameter<bool> clockParameter = ClockSelectionParameter;
			DeviceParameter<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> rateParameter = RateParameter;

			if (clockParameter == null || rateParameter == null)
				return;

			// In both branches each request is issued while the parameter is enabled, before
			// disabling when forcing and after re-enabling when restoring. If true arrives before
			// any false, the saved fields still hold their enum defaults and those are requested.
			if (trackExternalClock)
			{
				clockParameter.IsEnabled = true;
				clockParameter.RequestSet(_clockParent.ToBool());
				rateParameter.IsEnabled = true;
				rateParameter.RequestSet(_rateParent);
			}
			else
			{
				// Example: with clock currently true and rate R, these are saved, the clock is
				// requested as clockWhenForced.ToBool() and the rate as the Rate default, and both
				// are disabled; when the flag turns on again, _clockParent.ToBool() and R are
				// requested.
				_clockParent = clockParameter.FormattedValue.ToClockSelect();

				clockParameter.RequestSet(clockWhenForced.ToBool());
				clockParameter.IsEnabled = false;

				_rateParent = rateParameter.FormattedValue;

				rateParameter.RequestSet(rateWhenForced);
				rateParameter.IsEnabled = false;
			}
		}

		~ClockRateRelationshipHandler()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path clears the parameter references; the finalizer passes false and
		/// clears nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				ClockSelectionParameter = null;
				RateParameter = null;
			}

		}
	}
}
