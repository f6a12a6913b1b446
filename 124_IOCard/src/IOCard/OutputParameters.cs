/*
 * Models one output pair of a card as three device parameters: SRC enabled, clock selection and
 * rate. It reports them as a settings object and forwards requested settings to the parameters.
 * CreateAll builds one shared set of memory words through the driver and rebuilds the XML file
 * from them once, then gives each device the parameters at its own index in every word. Each
 * parameter update raises SettingChanged with just that field. SrcClockInterlock watches SRC
 * enabled: when it turns off, it saves clock and rate, forces them to defaults and disables them,
 * and when it turns on, it re-enables and restores them.
 */
using System.Diagnostics;
using System.Linq;

using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;

using PRIRORA.Severity;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
	internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
	{
		/// <summary>
		/// Keyed by ParameterId. The property getters index it directly, so a missing key throws,
		/// and a parameter of another type yields null through the as-cast.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<ParameterId, DeviceParameter> parameters;

		private SrcClockInterlock srcClockInterlock;

		private RensaviaOutputPair(int indexOnCard, PRIRORA.IODevice.DeviceIO device, System.Collections.Generic.Dictionary<ParameterId, DeviceParameter> parameters)
			: base(indexOnCard, device, parameters.Values.ToArray()){
			this.parameters = parameters;
			// Runs only after the dictionary is stored, because both the subscription and the
			// interlock read parameters through the properties.
			this.SubscribeToParameters();
			this.srcClockInterlock = new SrcClockInterlock(this);
		}

		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("IOCard.RensaviaOutputPair");

		internal DeviceParameter<bool> SrcEnabledParameter{
			get{
				return this.parameters[ParameterId.activeManager] as DeviceParameter<bool>;
			}
		}

		internal DeviceParameter<bool> ClockSelectionParameter{
			get{
				return this.parameters[ParameterId.wrapperSet] as DeviceParameter<bool>;
			}
		}

		internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter{
			get{
				return this.parameters[ParameterId.outputDisposed] as DeviceParameter<RensaviaOutputPairSettings.Rate>;
			}
		}

		/// <summary>
		/// Returns null once disposed; otherwise builds a fresh snapshot of the current formatted
		/// values, turning the clock's bool into a ClockSelection with ToClockSelect.
		/// </summary>
		public override RensaviaOutputPairSettings Settings{
			get{
				if(this.Disposed){
					return null;
				}
				RensaviaOutputPairSettings settings = new RensaviaOutputPairSettings{SrcEnabled = this.SrcEnabledParameter.FormattedValue, 
					Clock = this.ClockSelectionParameter.FormattedValue.ToClockSelect(), RateSelection = this.RateParameter.FormattedValue};
				Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, settings);
				return settings;
			}
		}

		private void SubscribeToParameters(){
			this.SrcEnabledParameter.ValueUpdated += this.OnSrcEnabledUpdated;
			this.ClockSelectionParameter.ValueUpdated += this.OnClockSelectionUpdated;
			this.RateParameter.ValueUpdated += this.OnRateUpdated;
		}

		/// <summary>
		/// Requests only the fields flagged as set. It returns false when disposed or given null,
		/// and true otherwise, even if no field was set, without checking any RequestSet result.
		/// The finally block pairs the Stop trace with the Start trace on every path, including the
		/// early returns.
		/// </summary>
		public override bool ApplySettings(RensaviaOutputPairSettings settings)
		{
			Tracer.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
			try{
				if(this.Disposed){
					return false;
				}
				if(settings == null){
					return false;
				}
				if(settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled)){
					this.SrcEnabledParameter.RequestSet(settings.SrcEnabled);
				}
				if(settings.FieldIsSet(RensaviaOutputPairSettings.Fields.ClockSelection)){
					this.ClockSelectionParameter.RequestSet(settings.Clock.ToBool());
				}
				if(settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Rate)){
					this.RateParameter.RequestSet(settings.RateSelection);
				}
				return true;
			}
			finally{
				Tracer.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
			}
		}

		public override string ToString()
		{
			return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", 
			                     this.IndexOnCard, this.SrcEnabledParameter.FormattedValue, this.ClockSelectionParameter.FormattedValue, this.RateParameter.FormattedValue);
		}

		/// <summary>
		/// Creates one memory word per ParameterId: two boolean groups, and one option word typed
		/// by Rate whose last argument is 0.
		/// </summary>
		private static System.Collections.Generic.Dictionary<ParameterId, WordInMemory> CreateMemoryWords(CardDriver driver)
		{
			return new System.Collections.Generic.Dictionary<ParameterId, WordInMemory>{{ParameterId.activeManager, driver.OpenGroupAndDisconnectNetwork(ParameterId.activeManager.ToString(),
				FunctionTokenConditionInfo.currentCaption, true, false)}, {ParameterId.wrapperSet, driver.OpenGroupAndDisconnectNetwork(ParameterId.wrapperSet.ToString(),
				FunctionTokenConditionInfo.lastContainer, false, false)}, {ParameterId.outputDisposed, 
				driver.JoinOptionsAndDisconnectNetwork<RensaviaOutputPairSettings.Rate>(ParameterId.outputDisposed.ToString(), FunctionTokenConditionInfo.previousNames, 0)}};
		}

		/// <summary>
		/// The words are created and the XML file is rebuilt once for all devices. The device at
		/// position i then gets element i of each word's DeviceParameters, so every word needs at
		/// least as many parameters as there are devices.
		/// </summary>
		internal static RensaviaOutputPair[] CreateAll(CardDriver driver, PRIRORA.IODevice.DeviceIO[] devices)
		{
			var memoryWords = RensaviaOutputPair.CreateMemoryWords(driver);
			driver.RebuildXmlFileAndDisconnectNetwork(memoryWords.Values);
			return devices.Select((device, index) => new RensaviaOutputPair(index, device, memoryWords.ToParameterDictionary(index))).ToArray();
		}

		/// <summary>
		/// The interlock reference is cleared after disposal so a repeated Dispose skips it.
		/// base.Dispose sits in finally so it still runs if the interlock throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try{
				if(disposing){
					SrcClockInterlock interlock = this.srcClockInterlock;
					if(interlock != null){
						interlock.Dispose();
						this.srcClockInterlock = null;
					}
				}
			}
			finally{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Each update handler reports a settings object with only the changed field assigned.
		/// </summary>
		private void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
		{
			this.SettingChanged(new RensaviaOutputPairSettings{SrcEnabled = e.Value});
		}

		private void OnClockSelectionUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
		{
			this.SettingChanged(new RensaviaOutputPairSettings{Clock = e.Value.ToClockSelect()});
		}

		private void OnRateUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<RensaviaOutputPairSettings.Rate> e)
		{
			this.SettingChanged(new RensaviaOutputPairSettings{RateSelection = e.Value});
		}

		private enum ParameterId
		{
			activeManager,
			wrapperSet,
			outputDisposed
		}
	}

	/// <summary>
	/// Ties clock selection and rate to the SRC enabled state, keeping the user's values while SRC
	/// is off and putting them back when it comes on.
	/// </summary>
	internal class SrcClockInterlock : System.IDisposable
	{
		/// <summary>
		/// Both defaults are the zero enum values, which are also the initial saved values. If SRC
		/// is turned on before it was ever turned off, the restore therefore requests these
		/// defaults.
		/// </summary>
		public const RensaviaOutputPairSettings.ClockSelection DefaultClockSelection = 0;
		public const RensaviaOutputPairSettings.Rate DefaultRate = 0;
		private RensaviaOutputPairSettings.ClockSelection savedClockSelection;
		private RensaviaOutputPairSettings.Rate savedRate;

		private DeviceParameter<bool> clockSelectionParameter;

		private DeviceParameter<RensaviaOutputPairSettings.Rate> rateParameter;

		public SrcClockInterlock(RensaviaOutputPair outputPair)
		{
			DeviceParameter<bool> srcEnabled = outputPair.SrcEnabledParameter;
			this.ClockSelectionParameter = outputPair.ClockSelectionParameter;
			this.RateParameter = outputPair.RateParameter;
			srcEnabled.ValueUpdated += this.OnSrcEnabledUpdated;
		}

		private DeviceParameter<bool> ClockSelectionParameter{
			get{return this.clockSelectionParameter;}
			set{this.clockSelectionParameter = value;}
		}

		private DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter{
			get{return this.rateParameter;}
			set{this.rateParameter = value;}
		}

		private void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
		{
			this.ApplySrcState(e.Value);
		}

		private void ApplySrcState(bool srcEnabled)
		{
			DeviceParameter<bool> clock = this.ClockSelectionParameter;
			DeviceParameter<RensaviaOutputPairSettings.Rate> rate = this.RateParameter;
			// Dispose nulls both references, so SRC updates arriving after disposal change
			// nothing.
			if(clock == null || rate == null){
				return;
			}
			// On enable, each parameter is re-enabled before its saved value is requested. On
			// disable, each current value is saved before the default is requested, so the later
			// restore returns the prior value rather than the default. Each parameter is disabled
			// last.
			if(srcEnabled){
				clock.IsEnabled = true;
				clock.RequestSet(this.savedClockSelection.ToBool());
				rate.IsEnabled = true;
				rate.RequestSet(this.savedRate);
			}
			else{
				this.savedClockSelection = clock.FormattedValue.ToClockSelect();
				clock.RequestSet(DefaultClockSelection.ToBool());
				clock.IsEnabled = false;
				this.savedRate = rate.FormattedValue;
				rate.RequestSet(DefaultRate);
				rate.IsEnabled = false;
			}
		}

		/// <summary>
		/// Dispose(false) does no work, because the only cleanup sits in the disposing branch.
		/// </summary>
		~SrcClockInterlock()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(disposing){
				this.ClockSelectionParameter = null;
				this.RateParameter = null;
			}
		}
	}

	internal static class MemoryWordExtensions
	{
		/// <summary>
		/// Keeps each key and takes the index-th DeviceParameter of its word, so index must be
		/// within range for every word.
		/// </summary>
		public static System.Collections.Generic.Dictionary<TKey, DeviceParameter> ToParameterDictionary<TKey>(this System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<TKey, WordInMemory>> memoryWords, int index)
		{
			return memoryWords.ToDictionary(pair => pair.Key, pair => pair.Value.DeviceParameters[index]);
		}
	}
}
