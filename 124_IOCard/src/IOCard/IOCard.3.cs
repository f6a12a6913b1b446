/*
 * Maps ADC gain, high sensitivity and gain offset controls, plus switch and input pair settings,
 * onto 16-bit words in card memory. AdcGainWord owns one memory word per ADC. It packs the gain
 * into the low 14 bits and the high sensitivity flag into bit 14. Its hosted parameters write
 * through it, and words read back from memory are split and passed to those parameters under the
 * word's lock. The two gain offset parameters differ only in whether they follow requested values
 * or hardware-confirmed values. SwitchWordDefinition and RensaviaInputPair build their memory
 * words through the card driver from fixed tables, and RensaviaInputPair relays parameter updates
 * as single-field settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using Bool = System.Boolean;

namespace PRIRORA.IOCard {
	/// <summary>
	/// Gain offset parameter reporting the gain offset that has been confirmed
	/// by the hardware.
	/// </summary>
	sealed internal class AchievedGainOffsetParameter : GainOffsetParameter {
		public AchievedGainOffsetParameter(IHostsDeviceParameters host)
		: base(host) { }

		#region Initaliation and Clean-up

		#region Initialisation
		public override string Name {
			get { return WindowCollection.AchievedGainOffset.ToString();}
		}

		/// <summary>
		/// Subscribes to confirmed updates rather than plain value updates, so the reported offset
		/// only changes once the hardware has confirmed a value.
		/// </summary>
		protected override void AttachValueChangedHandler(DeviceParameter<Bool> deviceParameter) {
			deviceParameter.ConfirmedValueUpdated += OnConfirmedValueUpdated;
		}

		/// <summary>
		/// Requires every offsetting parameter to be a DeviceParameter&lt;ushort, bool&gt;, because
		/// the cast throws InvalidCastException for any other type.
		/// </summary>
		protected override bool SelectValue(DeviceParameter<bool> deviceParameter) {
			return ((DeviceParameter<ushort, bool>)deviceParameter).ConfirmedFormattedValue;
		}

		private void OnConfirmedValueUpdated(object sender, EventArgs e) {
			RefreshFormattedValue();
		}

		/// <summary>
		/// Accepts the offsetters only once every one of them has received at least one confirmed
		/// value; an empty dictionary passes, because All returns true when there are no elements.
		/// </summary>
		protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
		{
			var offsetters = offsettingParameters.Keys;

			return offsetters.All(HasReceivedConfirmedValue);
		}

		private static bool HasReceivedConfirmedValue(DeviceParameter<bool> offsetter)
		{
			return ((DeviceParameter<ushort, bool>)offsetter).ReceivedAnyConfirmedValue;
		}
		#endregion

		#endregion
	}

	/// <summary>
	/// Gain offset parameter following the requested gain offset.
	/// </summary>
	sealed internal class RequestedGainOffsetParameter : GainOffsetParameter {
		public RequestedGainOffsetParameter(IHostsDeviceParameters host)
		: base(host) { }

		#region Initaliation and Clean-up

		public override string Name {
			get { return WindowCollection.GainOffset.ToString(); }
		}

		#endregion

		#region Initialisation
		/// <summary>
		/// Follows requested values through ValueUpdated, so the offset reflects what has been
		/// asked for before any hardware confirmation.
		/// </summary>
		protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter) {
			((DeviceParameter<ushort, bool>)deviceParameter).ValueUpdated += OnValueUpdated;
		}

		protected override bool SelectValue(DeviceParameter<bool> deviceParameter) {
			return ((DeviceParameter<ushort, bool>)deviceParameter).FormattedValue;
		}

		private void OnValueUpdated(object sender, EventArgs e) {
			RefreshFormattedValue();
		}
		#endregion
	}

	/// <summary>
	/// Word in card memory holding the input gain of an ADC together with its
	/// high sensitivity flag.
	/// </summary>
	sealed internal class AdcGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters {
		/// <summary>
		/// Bit 14 carries the high sensitivity flag; bit 15 belongs to neither mask.
		/// </summary>
		private const ushort HighSensitivityMask = 0x4000;
		/// <summary>
		/// The low 14 bits carry the native gain, giving a range of 0 to 16383.
		/// </summary>
		private const ushort GainMask = 0x3FFF;

		private CardDriver card;
		private readonly ushort adcOffset;
		/// <summary>
		/// Set once in the constructor; when false, the Set...InMemory methods report success
		/// without writing anything.
		/// </summary>
		private readonly Bool writesEnabled;
		private readonly HighSensitivityParameter highSensitivityParameter;
		private readonly GainParameter gainParameter;
		private readonly AchievedGainDeviceParameter achievedGainParameter;
		/// <summary>
		/// Shadow of the last accepted or written word, guarded by lockObject; the rejected half of
		/// a word read from memory is not copied into it, so the previous value can be written
		/// back.
		/// </summary>
		private ushort currentWord;
		/// <summary>
		/// Shared with HighSensitivityParameter through LockObject, so parameter writes and the
		/// processing of words from memory run one at a time.
		/// </summary>
		private readonly object lockObject = new object();

		/// Creates the gain word of the ADC at the given offset from the card's
		/// base address and sets its initial value from the parameters' defaults.
		internal AdcGainWord(CardDriver card, ushort adcOffset)
		: base(card.CardHost, CalculateAddress(card, adcOffset)) {

			this.card = card;
			this.adcOffset = adcOffset;

			highSensitivityParameter = new HighSensitivityParameter(this);
			gainParameter = new GainParameter(this);
			achievedGainParameter = new AchievedInputGainDeviceParameter(this, WindowCollection.AchievedGain.ToString());

			writesEnabled = true;

			// Builds the starting word from the parameters' default formatted values before
			// InitialiseMemory runs; e.g. a native gain of 0x0123 with the default high
			// sensitivity of false (native 1, active low) gives 0x4123.
			ushort gainWord;
			gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out gainWord);

			ushort highSensitivityWord;
			highSensitivityParameter.ConvertFormattedValueToNativeValue(highSensitivityParameter.FormattedValue, out highSensitivityWord);

			currentWord = ComposeWord(gainWord, highSensitivityWord);


			InitialiseMemory();
		}

		#region Device Parameter List
		/// <summary>
		/// Returns a new array on each call, in the order gain, achieved gain, high sensitivity.
		/// </summary>
		public override DeviceParameter[] DeviceParameters {
			get {
				return new DeviceParameter [] {
					gainParameter,
					achievedGainParameter,
					highSensitivityParameter
				};
			}
		}
		#endregion

		public override ushort Value { get { lock(lockObject) { return currentWord; } } }

		public object LockObject { get { return lockObject; } }

		public IProvidesOperatingLevel OperatingLevel {
			// Returns null once Dispose has cleared the card reference.
			get { return card == null ? null : card.CardHost.OperatingLevel; }
		}

		/// --- IHostsGainParameters Interface  ---
		public GainDeviceParameter InputGainParameter {
			get { return gainParameter; }
		}

		public AchievedGainDeviceParameter AchievedGainParameter {
			get { return achievedGainParameter; }
		}
		/// <summary>
		/// Builds a fresh dictionary on each call, so callers can change it without affecting this
		/// word.
		/// </summary>
		public Dictionary<WindowCollection, DeviceParameter> ParameterDictionary {
			get {
				var parameters = new Dictionary<WindowCollection, DeviceParameter>();

				parameters.Add(WindowCollection.Gain, gainParameter);
				parameters.Add(WindowCollection.AchievedGain, achievedGainParameter);
				parameters.Add(WindowCollection.HighSensitivity, highSensitivityParameter);

				return parameters;
			}
		}

		/// <summary>
		/// Any non-zero high sensitivity sets bit 14, so native 1 from the parameter and 0x4000
		/// extracted from memory are handled alike. For example, gain 0x0123 with 1 gives 0x4123,
		/// and with 0 gives 0x0123.
		/// </summary>
		private static ushort ComposeWord(ushort gain, ushort highSensitivity) {
			return highSensitivity == 0 ? gain : (ushort)(gain | HighSensitivityMask); // 16384 == 0x4000
		}

		/// <summary>
		/// Returns 0x4000 or 0, not 1 or 0; callers depend only on zero versus non-zero, which
		/// matches the active-low conversion.
		/// </summary>
		private static ushort ExtractHighSensitivity(ushort word) {
			return (ushort)(word & HighSensitivityMask); // 16384 == 0x4000
		}

		private static ushort ExtractGain(ushort word) {
			return (ushort)(word & GainMask); // 16383 == 0x3FFF
		}

		/// <summary>
		/// The word sits two past the card's base address plus the ADC offset; e.g. a base of
		/// 0x1000 and an offset of 6 give 0x1008.
		/// </summary>
		private static uint CalculateAddress(CardDriver card, ushort adcOffset) {
			return card.AddressInHostMemory + 2 + adcOffset;
		}

		/// <summary>
		/// Replaces only the sensitivity bit, keeps the gain bits of the shadow word and writes the
		/// whole word; it returns false without changing the shadow word when memory can't be
		/// written.
		/// </summary>
		public bool SetHighSensitivityInMemory(ushort highSensitivity) {
			if(!writesEnabled)
				return true;

			if(!CanBeWrittenTo)
				return false;

			currentWord = ComposeWord(ExtractGain(currentWord), highSensitivity);

			return WriteCurrentValueToMemory();
		}

		/// <summary>
		/// Reads memory directly rather than the shadow word, so the result is 0x4000 or 0.
		/// </summary>
		public bool ReadHighSensitivityFromMemory(out ushort highSensitivity) {
			highSensitivity = 0;
			ushort wordFromMemory;
			if(!ReadValueFromMemory(out wordFromMemory))
				return false;

			// Strip out the current gain, leave the rest unchanged
			//
			highSensitivity = ExtractHighSensitivity(wordFromMemory);
			return true;
		}

		/// <summary>
		/// Updates the shadow word only if the parameter accepts the value, so a rejected value
		/// leaves the previous bit in place for write-back.
		/// </summary>
		private Bool ProcessHighSensitivityWord(ushort highSensitivity) {
			if(!highSensitivityParameter.ProcessNativeValue(highSensitivity))
				return false;

			currentWord = ComposeWord(ExtractGain(currentWord), highSensitivity);
			return true;
		}

		/// <summary>
		/// Mirrors SetHighSensitivityInMemory for the gain bits and keeps the current sensitivity
		/// bit.
		/// </summary>
		bool IHostsGainParameters.SetGainInMemory(ushort gain) {
			if(!writesEnabled)
				return true;

			if(!CanBeWrittenTo)
				return false;

			currentWord = ComposeWord(gain, ExtractHighSensitivity(currentWord));

			return WriteCurrentValueToMemory();
		}

		/// <summary>
		/// Returns the low 14 bits read from memory and ignores the sensitivity bit.
		/// </summary>
		bool IHostsGainParameters.ReadGainFromMemory(out ushort gain) {
			gain = 0;
			ushort wordFromMemory;
			if(!ReadValueFromMemory(out wordFromMemory))
				return false;

			gain = ExtractGain(wordFromMemory);
			return true;
		}

		private bool ProcessGainWord(ushort gain) {
			if(!gainParameter.ProcessNativeValue(gain))
				return false;

			currentWord = ComposeWord(gain, ExtractHighSensitivity(currentWord));
			return true;
		}

		/// <summary>
		/// Splits a word read from memory and offers each half to its parameter under the lock. The
		/// achieved gain parameter always receives the gain bits, even when the requested gain
		/// parameter rejects them. If either half is rejected, the shadow word is written back,
		/// still holding the last accepted value for that half. For example, reading 0x4FFF when
		/// gain 0x0FFF is rejected and the old gain is 0x0123 writes 0x4123.
		/// </summary>
		protected override void ProcessNewWordFromMemory(ushort newWord) {
			Trace.TraceEvent(TraceEventType.Verbose, 0,
			                 "{0} ProcessNewWordFromMemory({1})", this, newWord);

			var highSensitivityWord = ExtractHighSensitivity(newWord);
			var gainWord = ExtractGain(newWord);

			var writeBack = false;
			lock(lockObject) {
				writeBack = !ProcessHighSensitivityWord(highSensitivityWord);
				AchievedGainParameter.ProcessNativeValue(gainWord);
				if(!ProcessGainWord(gainWord))
					writeBack = true;
				if(writeBack) {
					WriteCurrentValueToMemory();
				}
			}
		}

		/// <summary>
		/// Clears the card reference after base disposal, which makes OperatingLevel return null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			card = null;
		}

		public override string ToString() {
			return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", card, adcOffset,
			                     LocalAddress, currentWord);
		}

		/// <summary>
		/// Always reports the Ethernet family for the parameters hosted by this word.
		/// </summary>
		Families IHostsDeviceParameters.Family { get { return Families.Ethernet; } }
	}

	#region ActiveLowBoolParameter class

	/// <summary>
	/// Inverts the sense of a native boolean: native zero means true and any non-zero native value
	/// means false, while true is written as 0 and false as 1.
	/// </summary>
	internal abstract class ActiveLowBoolParameter : BoolDeviceParameter {
		protected ActiveLowBoolParameter(IHostsDeviceParameters host)
		: base(host) {}

		#region IHostedWordApplication Interface

		public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue) {
			formattedValue = nativeValue == 0x0000;
			return true;
		}

		public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue) {
			nativeValue = (ushort)(formattedValue ? 0x0000 : 0x0001);
			return true;
		}
		#endregion
	}

	#endregion

	#region HighSensitivityParameter class

	internal sealed class HighSensitivityParameter : ActiveLowBoolParameter {
		/// <summary>
		/// False is stored as native 1, which sets bit 14 of the gain word.
		/// </summary>
		public const Bool DefaultValue = false;

		private AdcGainWord parentWord;
		internal HighSensitivityParameter(AdcGainWord parent)
		: base(parent) {
			parentWord = parent;
			InitialiseFormattedValue(DefaultValue);
		}

		#region Initialisation
		public override string Name {
			get { return WindowCollection.HighSensitivity.ToString(); }
		}
		#endregion

		#region Operation
		/// <summary>
		/// Copies parentWord to a local first, so the null check and the later calls use the same
		/// reference even if Dispose clears the field in the meantime. The memory write runs under
		/// the gain word's lock, which keeps it from interleaving with ProcessNewWordFromMemory.
		/// </summary>
		protected override bool SetValueInHost(bool value) {
			var parent = parentWord;
			if (parent == null)
				return false;

			ushort nativeValue;
			if (!ConvertFormattedValueToNativeValue(value, out nativeValue))
				return false;

			lock (parent.LockObject)
			{
				if (!parent.SetHighSensitivityInMemory(nativeValue))
				{
					Trace.TraceEvent(TraceEventType.Warning, 0,
					                 "{0} SetValueInHardware({1}): FAILED to set memory to {1}",
					                 this, value);
					return false;
				}

			}
			return true;
		}
		#endregion
		#region Network Dispatchers
		public override void BuildNetParameter() {
			NetParameter = new BoolParameter(Name, this);
		}
		#endregion

		#region IHostedWordApplication Interface
		/// <summary>
		/// Reads the live memory word, so the native value is 0x4000 rather than 1 when the bit is
		/// set; the active-low conversion treats both as false.
		/// </summary>
		public override bool GetCurrentNativeValue(out ushort nativeValue) {
			nativeValue = 0;
			var parent = parentWord;
			return parent != null && parent.ReadHighSensitivityFromMemory(out nativeValue);
		}
		#endregion

		/// <summary>
		/// Drops the back reference to the gain word only on explicit disposal; base disposal runs
		/// in every case.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if(disposing) {
					parentWord = null;
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}

		public override string ToString() {
			return string.Format("{0}.HighSensitivityParameter[{1}]", parentWord, FormattedValue);
		}
	}
	#endregion

	#region SwitchWordDefinition struct
	/// <summary>
	/// Describes one switch word: the address type passed to the card driver, the parameter name
	/// used as both key and word name, and a flag passed through unchanged.
	/// </summary>
	internal struct SwitchWordDefinition {
		private readonly TextFileAttributeBuilderType addressType;
		private readonly WindowCollection parameterName;
		private readonly Bool flag;

		private SwitchWordDefinition(TextFileAttributeBuilderType addressType, WindowCollection parameterName, Bool flag) {
			this.addressType = addressType;
			this.parameterName = parameterName;
			this.flag = flag;
		}

		/// <summary>
		/// All five definitions pass false as the flag; names must be unique, because ToDictionary
		/// throws ArgumentException on a duplicate key.
		/// </summary>
		private static readonly SwitchWordDefinition[] Definitions = {
			new SwitchWordDefinition(TextFileAttributeBuilderType.containerSet, WindowCollection.PhantomPower, false),
			new SwitchWordDefinition(TextFileAttributeBuilderType.previousNode, WindowCollection.Attention, false),
			new SwitchWordDefinition(TextFileAttributeBuilderType.optionsPosition, WindowCollection.Pad, false),
			new SwitchWordDefinition(TextFileAttributeBuilderType.propStore, WindowCollection.HpfIn, false),
			new SwitchWordDefinition(TextFileAttributeBuilderType.timerEnabled, WindowCollection.Limiter, false),
		};

		public TextFileAttributeBuilderType AddressType { get { return addressType; } }
		public WindowCollection ParameterName { get { return parameterName; } }
		public Bool Flag { get { return flag; } }

		/// <summary>
		/// Creates one memory word per definition through the card driver, keyed by parameter name,
		/// always with false as the last argument.
		/// </summary>
		public static Dictionary<WindowCollection, WordInMemory> CreateMemoryWords(CardDriver card) {
			return Definitions.ToDictionary(definition => definition.ParameterName,
			                                definition => card.CloseTeltanexAndClearCommand(definition.ParameterName.ToString(),
			                                                                               definition.AddressType,
			                                                                               definition.Flag,
			                                                                               false));
		}
	}

	#endregion

	#region RensaviaInputPair Class

	/// <summary>
	/// Holds the SrcEnable and LockStatus parameters of one channel and converts between them and
	/// RensaviaInputPairSettings.
	/// </summary>
	internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings> {
		#region Settings Enumeration

		private enum Setting {
			SrcEnable,
			LockStatus
		}
		#endregion

		private readonly Dictionary<Setting, DeviceParameter> parameters;

		private RensaviaInputPair(int channelIndex, DeviceIO deviceIO, Dictionary<Setting, DeviceParameter> parameters)
		: base(channelIndex, deviceIO, parameters.Values.ToArray()) {
			this.parameters = parameters;
			AttachHandlers();
		}

		internal DeviceParameter<bool> SrcEnableParameter { get { return parameters[Setting.SrcEnable] as DeviceParameter<bool>; } }
		internal DeviceParameter<bool> LockStatusParameter { get { return parameters[Setting.LockStatus] as DeviceParameter<bool>; } }

		#region Device Properties

		/// <summary>
		/// Returns null after disposal; otherwise returns a snapshot of both formatted values.
		/// </summary>
		public override RensaviaInputPairSettings Settings {
			get {
				if (Disposed)
					return null;

				return new RensaviaInputPairSettings {
					                                SrcEnabled = ((DeviceParameter<ushort, bool>)SrcEnableParameter).FormattedValue,
					                                LockStatus = ((DeviceParameter<ushort, bool>)LockStatusParameter).FormattedValue
				                                };
			}
		}
		#endregion

		#region Initialisation

		private void AttachHandlers() {
			((DeviceParameter<ushort, bool>)SrcEnableParameter).ValueUpdated += OnSrcEnableUpdated;
			((DeviceParameter<ushort, bool>)LockStatusParameter).ValueUpdated += OnLockStatusUpdated;
		}
		#endregion

		#region Device Application

		/// <summary>
		/// Applies only SrcEnabled, and only when that field is marked as set; LockStatus in the
		/// settings is ignored. It returns true even when no field was applied.
		/// </summary>
		public override bool ApplySettings(RensaviaInputPairSettings settings) {
			if(Disposed)
				return false;

			if (settings == null)
				return false;

			if(settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
				((DeviceParameter<ushort, bool>)SrcEnableParameter).RequestSet(settings.SrcEnabled);
			return true;
		}
		#endregion

		/// <summary>
		/// Both words are created once per card and shared by all channels; SrcEnable and
		/// LockStatus pass opposite values in the two boolean arguments.
		/// </summary>
		private static Dictionary<Setting, WordInMemory> CreateMemoryWords(CardDriver card) {
			var memoryWords = new Dictionary<Setting, WordInMemory>();

			memoryWords.Add(Setting.SrcEnable, card.CloseTeltanexAndClearCommand(Setting.SrcEnable.ToString(), TextFileAttributeBuilderType.firstUri, true, false));

			memoryWords.Add(Setting.LockStatus, card.CloseTeltanexAndClearCommand(Setting.LockStatus.ToString(), TextFileAttributeBuilderType.cancelID, false, true));

			return memoryWords;
		}


		/// <summary>
		/// Registers all memory words with the card driver before building the channels, then gives
		/// each channel, by index, the share of the words that SplitReference selects for it.
		/// </summary>
		internal static RensaviaInputPair[] Create(CardDriver card, DeviceIO[] channels) {
			var memoryWords = CreateMemoryWords(card);

			card.NavigateEditorAndClearCommand(memoryWords.Values);

			return channels.Select((ch, i) => new RensaviaInputPair(i, ch, XmlFileOptionsBuilderType.SplitReference<Setting>(memoryWords, i))).ToArray();
		}
		/// <summary>
		/// Sends a settings object with only SrcEnabled assigned, so listeners receive just the
		/// changed field.
		/// </summary>
		private void OnSrcEnableUpdated(object sender, ParameterValueEventArgs<bool> e) {
			var settings = new RensaviaInputPairSettings();
			settings.SrcEnabled = e.Value;
			SettingChanged(settings);
		}

		private void OnLockStatusUpdated(object sender, ParameterValueEventArgs<bool> e) {
			var settings = new RensaviaInputPairSettings();
			settings.LockStatus = e.Value;
			SettingChanged(settings);
		}

	}

	#endregion
}
