/*
 * Exposes one output pair of the card as three device parameters and maps them to and from
 * RensaviaOutputPairSettings: SrcEnabled and Clock as bools, and the rate as a
 * RensaviaOutputPairSettings.Rate. As with the input pair, Create builds the memory words once and
 * gives each DeviceIO the parameters at its index. Each pair owns a RensaviaOutputPairSrcHandler,
 * which is created after the pair's own subscriptions and disposed together with the pair.
 * Settings reads and ApplySettings calls are traced, and parameter updates come back through
 * SettingChanged. Clock is held as a bool on the device and is converted with ToClockSelect and
 * ToBool.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
	/// <summary>
	/// One output pair on the card. A switch-off of SRC is mirrored by RensaviaOutputPairSrcHandler,
	/// which parks clock and rate.
	/// </summary>
	internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
	{
		readonly Dictionary<Param, DeviceParameter> parameters;
		/// <summary>
		/// Set in the constructor and cleared by Dispose, so it is null only after disposal.
		/// </summary>
		private RensaviaOutputPairSrcHandler srcHandler;

		private RensaviaOutputPair(int index, DeviceIO io, Dictionary<Param, DeviceParameter> parameters)
			: base(index, io, parameters.Values.ToArray())
		{
			this.parameters = parameters;
			SubscribeToParameters();

			// Created last because the handler reads SrcEnabledParameter, ClockParameter and
			// RateParameter, and these need the parameters field to be assigned.
			srcHandler = new RensaviaOutputPairSrcHandler(this);
		}

		private enum Param // Enables device params to be identified by name
		{
			wrapperLength,
			wrapperAvailable,
			nextHandler,
		}

		/// <summary>
		/// Shared by all pairs. Messages use the pair's ToString for {0}.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("IOCard.RensaviaOutputPair");

		internal DeviceParameter<bool> SrcEnabledParameter { get { return parameters[Param.wrapperLength] as DeviceParameter<bool>; } }

		internal DeviceParameter<bool> ClockParameter { get { return parameters[Param.wrapperAvailable] as DeviceParameter<bool>; } }

		internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter { get { return parameters[Param.nextHandler] as DeviceParameter<RensaviaOutputPairSettings.Rate>; } }

		public override RensaviaOutputPairSettings Settings
		{
			get 
			{
				if (Disposed) return null;
				// A fresh object is built on each read, and the bool clock parameter is turned
				// into a ClockSelection.
				RensaviaOutputPairSettings settings = new RensaviaOutputPairSettings
				{ 
					SrcEnabled = SrcEnabledParameter.FormattedValue,
					Clock = ClockParameter.FormattedValue.ToClockSelect(),
					RateSelection = RateParameter.FormattedValue 
				}; 
				trace.TraceEvent(TraceEventType.Verbose,0, "{0}.get_Settings returning \"{1}\"", this, settings);
				return settings;
			}
		}

		private void SubscribeToParameters()
		{
			SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
			ClockParameter.ValueUpdated += OnClockUpdated;
			RateParameter.ValueUpdated += OnRateUpdated;
		}

		public override bool ApplySettings(RensaviaOutputPairSettings settings)
		{
			// Start and Stop events bracket the call. Stop sits in the finally block, so it is
			// also logged after the early false returns.
			trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
			try
			{
				if (Disposed) return false;
				if (settings == null) return false;

				// Each field is requested only when it is marked set, so a partial settings object
				// leaves the other parameters untouched.
				if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Enabled))
					SrcEnabledParameter.RequestSet(settings.SrcEnabled);

				if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
					ClockParameter.RequestSet(settings.Clock.ToBool());

				if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
					RateParameter.RequestSet(settings.RateSelection);

				return true;
			}
			finally
			{
				trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);			
			}
		}

		/// <summary>
		/// Shows the raw FormattedValue of each parameter, so the clock appears here as a bool, not
		/// as a ClockSelection.
		/// </summary>
		public override string ToString()
		{
			return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", 
				IndexOnCard, SrcEnabledParameter.FormattedValue, ClockParameter.FormattedValue, RateParameter.FormattedValue );
		}

		// Create a dictionary containing the memory words behind the parameters
		private static Dictionary<Param, WordInMemory> CreateWords(CardDriver driver)
		{
			return new Dictionary<Param, WordInMemory>
			{
                // The Wordin memory instances that facilitate the use of the parameters
				{ Param.wrapperLength, driver.ConnectPathAndPublishAssistant(Param.wrapperLength.ToString(), ToolboxContextConditionSet.queryToken, true, false) },
				{ Param.wrapperAvailable, driver.ConnectPathAndPublishAssistant(Param.wrapperAvailable.ToString(), ToolboxContextConditionSet.windowHandle, false, false) },
				{ Param.nextHandler, driver.LoadStubAndPublishAssistant(Param.nextHandler.ToString(), ToolboxContextConditionSet.logCount, default(RensaviaOutputPairSettings.Rate)) }
			};
		}

		internal static RensaviaOutputPair[] Create(CardDriver driver, DeviceIO[] ios)
		{
			var words = CreateWords(driver);
			// Called once with all words, before any pair is built.
			driver.DisableSelectionAndPublishAssistant(words.Values);

			// The pair at position i gets DeviceParameters[i] of each shared word.
			return ios.Select((io, index) => new RensaviaOutputPair(index, io, words.ToParameters(index))).ToArray();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The handler is copied to a local, disposed, and then the field is nulled, so a
				// second Dispose skips it. The finally block makes base.Dispose run even if the
				// handler's Dispose throws.
				if (disposing)
				{
					RensaviaOutputPairSrcHandler handler = srcHandler;
					if (handler != null)
					{
						handler.Dispose();
						srcHandler = null;
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
		{
            SettingChanged(new RensaviaOutputPairSettings { SrcEnabled = e.Value });
		}

		private void OnClockUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
		{
            // The bool from the device is converted back to ClockSelection before it is reported.
            SettingChanged(new RensaviaOutputPairSettings { Clock = e.Value.ToClockSelect() });
		}

		private void OnRateUpdated(object sender, ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> e)
		{
			SettingChanged(new RensaviaOutputPairSettings {RateSelection = e.Value});
		}
	}
}
