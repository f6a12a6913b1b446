/*
 * Presents each output pair of a card as three device parameters: a SrcEnabled flag, a clock
 * selection carried as a bool, and a rate. It converts between those parameters and
 * RensaviaOutputPairSettings. Create builds one memory layout shared by all pairs, then gives each
 * DeviceIO the parameters at its own index. Settings reads the current values, ApplySettings
 * requests writes, and parameter updates go out through SettingChanged. A companion handler,
 * created with each pair and disposed with it, watches SrcEnabled: turning it off saves clock and
 * rate, resets them to defaults and disables them, and turning it on restores them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using Pair = PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings;
using ClockSelection = PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection;
using Rate = PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate;

namespace PRIRORA.IOCard
{
	/// <summary>
	/// The output half of an RENSAVIA pair.
	/// </summary>
	internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
	{

        /// <summary>
        /// Keys for the per-pair parameter dictionary and, through ToString, the names passed to
        /// the driver: categoryHeader holds SrcEnabled, containerInstance the clock selection,
        /// logCount the rate.
        /// </summary>
        private enum ParameterName
        {
            categoryHeader,
            containerInstance,
            logCount
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource Trace = new PRIRORA.Severity.SeverityTraceSource("IOCard.RensaviaOutputPair");

		RensaviaOutputPairSrcHandler srcHandler;

		/// <summary>
		/// The dictionary must be assigned before SubscribeToParameters, because the properties
		/// read it, and the handler must come last, because its constructor reads those properties.
		/// </summary>
		private RensaviaOutputPair(int index, DeviceIO io, Dictionary<ParameterName, DeviceParameter> parameters)
		: base(index, io, parameters.Values.ToArray())
		{
			this.parameters = parameters;
			SubscribeToParameters();

			srcHandler = new RensaviaOutputPairSrcHandler(this);
		}

		readonly Dictionary<ParameterName, DeviceParameter> parameters;

		/// <summary>
		/// Each property throws KeyNotFoundException if its key is absent, and the as cast yields
		/// null if the stored parameter has a different value type.
		/// </summary>
		internal DeviceParameter<bool> SrcEnabledParameter
		{
			get { return parameters[ParameterName.categoryHeader] as DeviceParameter<bool>; }
		}

		internal DeviceParameter<bool> ClockSelectionParameter
		{
			get { return parameters[ParameterName.containerInstance] as DeviceParameter<bool>; }
		}

		internal DeviceParameter<Rate> RateParameter
		{
			get { return parameters[ParameterName.logCount] as DeviceParameter<Rate>; }
		}

		/// <summary>
		/// Once disposed this returns null; otherwise it builds a new snapshot each call,
		/// converting the bool clock value with ToClockSelect.
		/// </summary>
		public override RensaviaOutputPairSettings Settings
		{
			get 
			{
				if(Disposed)
					return null;
				
				var settings = new Pair
				{
					SrcEnabled = SrcEnabledParameter.FormattedValue,
					Clock = ClockSelectionParameter.FormattedValue.ToClockSelect(),
					RateSelection = RateParameter.FormattedValue
				};
				
				Trace.TraceEvent (TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, settings);
				
				return settings;
			}
		}

		void SubscribeToParameters()
		{
			SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
			ClockSelectionParameter.ValueUpdated += OnClockSelectionUpdated;
			RateParameter.ValueUpdated += OnRateUpdated;
		}

		/// <summary>
		/// Returns false, touching nothing, when disposed or given null; true only means the
		/// requests were issued.
		/// </summary>
		public override bool ApplySettings(RensaviaOutputPairSettings settings)
		{
			Trace.TraceEvent (TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
			
			// The Stop trace sits in finally so it pairs with Start even on the early returns or
			// an exception.
			try
			{
				if(Disposed)
					return false;

				if(settings == null)
					return false;

				// Only fields marked set are requested, so a settings object carrying just
				// SampleRate leaves SrcEnabled and clock as they are.
				if(settings.FieldIsSet(Pair.Fields.Source))
					SrcEnabledParameter.RequestSet(settings.SrcEnabled);

				if(settings.FieldIsSet(Pair.Fields.ClockSource))
					ClockSelectionParameter.RequestSet(settings.Clock.ToBool());

				if(settings.FieldIsSet(Pair.Fields.SampleRate))
					RateParameter.RequestSet(settings.RateSelection);

				return true; 
			}
			finally
			{ Trace.TraceEvent (TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings); }
		}

		public override string ToString()
		{
			return string.Format ("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", IndexOnCard, SrcEnabledParameter.FormattedValue, ClockSelectionParameter.FormattedValue, RateParameter.FormattedValue);
		}

		/// <summary>
		/// Builds the three words shared by every pair: two bool words and one rate word that
		/// starts at default(Rate).
		/// </summary>
		static Dictionary<ParameterName, WordInMemory> CreateMemory(CardDriver driver)
		{
			return new Dictionary<ParameterName, WordInMemory>
			{
				{ ParameterName.categoryHeader, (WordInMemory)driver.OpenDirectoryAndClonePane(ParameterName.categoryHeader.ToString(), MenuItemStackActivityService.timerCollection, true, false) },
				{ ParameterName.containerInstance, (WordInMemory)driver.OpenDirectoryAndClonePane(ParameterName.containerInstance.ToString(), MenuItemStackActivityService.valuesCount, false, false) },
				{ ParameterName.logCount, (WordInMemory)driver.ChangeActivatorAndClonePane(ParameterName.logCount.ToString(), MenuItemStackActivityService.userDataCount, default(Rate)) }
			};
		}

		/// <summary>
		/// The memory is built once and registered with BuildServerAndClonePane before any pair is
		/// made. With four ios, pair i receives element i of each word's DeviceParameters, so every
		/// word must hold at least as many entries as there are ios.
		/// </summary>
		internal static RensaviaOutputPair[] Create(CardDriver driver, DeviceIO[] ios)
		{
            var memory = CreateMemory(driver);
            driver.BuildServerAndClonePane(memory.Values);

            return ios.Select((io, index) => new RensaviaOutputPair(index, io, memory.BuildMemory(index))).ToArray();
        }

		/// <summary>
		/// The handler is disposed only on explicit disposal, and the field is cleared so a second
		/// call skips it. base.Dispose runs in finally even if the handler throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					var handler = srcHandler;
					
					if(handler != null)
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

		/// <summary>
		/// Each update handler reports a settings object with only the changed field filled in.
		/// </summary>
		void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new Pair { SrcEnabled = e.Value });
		}

		void OnClockSelectionUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new Pair { Clock = e.Value.ToClockSelect() });
		}

		void OnRateUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<Rate> e)
		{
			SettingChanged(new Pair { RateSelection = e.Value });
		}
	}

	/// <summary>
	/// Couples the clock and rate parameters to the SrcEnabled flag of one output pair.
	/// </summary>
	internal class RensaviaOutputPairSrcHandler : IDisposable
	{
		public const ClockSelection DefaultClockSelection = default(ClockSelection);
		public const Rate DefaultRate = default(Rate);

		/// <summary>
		/// Saved while SrcEnabled is off. Both start at their defaults, so enabling before any
		/// disable writes the defaults back.
		/// </summary>
		ClockSelection storedClockSelection;
		Rate storedRate;

		/// <summary>
		/// Takes references to all three parameters but subscribes only to SrcEnabled.
		/// </summary>
		public RensaviaOutputPairSrcHandler(RensaviaOutputPair pair)
		{
			var srcEnabled = pair.SrcEnabledParameter;
			
			SrcEnabledParameter = srcEnabled;
			ClockSelectionParameter = pair.ClockSelectionParameter;
			RateParameter = pair.RateParameter;
			
			srcEnabled.ValueUpdated += OnSrcEnabledUpdated;
		}

		private DeviceParameter<bool> SrcEnabledParameter { get; set; }
		private DeviceParameter<bool> ClockSelectionParameter { get; set; }
		private DeviceParameter<Rate> RateParameter { get; set; }

		void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
		{
			ApplySrcEnabled(e.Value);
		}

		/// <summary>
		/// Turning off: clock and rate are read before the reset so the saved value is the one in
		/// place beforehand, then the defaults are requested and the parameters are disabled.
		/// Turning on: each parameter is enabled before its saved value is requested. After
		/// disposal both references are null, so the method returns without acting.
		/// </summary>
		void ApplySrcEnabled(bool srcEnabled)
		{
			var clock = ClockSelectionParameter;
			var rate = RateParameter;
			
			if(clock == null || rate == null)
				return;
			
			if(srcEnabled)
			{
				clock.IsEnabled = true;
				clock.RequestSet (storedClockSelection.ToBool ());
				rate.IsEnabled = true;
				rate.RequestSet (storedRate);
				return;
			}

			storedClockSelection = clock.FormattedValue.ToClockSelect ();
			clock.RequestSet (DefaultClockSelection.ToBool ());
			clock.IsEnabled = false;
			
			storedRate = rate.FormattedValue;
			rate.RequestSet (DefaultRate);
			rate.IsEnabled = false;
		}

        /// <summary>
        /// The finalizer calls Dispose(false), which does nothing, since all cleanup is of managed
        /// references.
        /// </summary>
        ~RensaviaOutputPairSrcHandler()
        {
            Dispose(false);
        }

        public void Dispose()
		{
            Dispose(true);
			GC.SuppressFinalize (this);
		}

        /// <summary>
        /// Unsubscribes and clears the references, so a late event cannot change the pair's
        /// parameters.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
				var srcEnabled = SrcEnabledParameter;
				if (srcEnabled != null)
				{
					srcEnabled.ValueUpdated -= OnSrcEnabledUpdated;
					SrcEnabledParameter = null;
				}
				ClockSelectionParameter = null;
				RateParameter = null;
            }
        }
	}
}
