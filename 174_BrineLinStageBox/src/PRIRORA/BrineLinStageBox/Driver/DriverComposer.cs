/*
 * Registers a driver factory for the MP8R stage box and defines the driver, its classification and
 * a per-parameter manager that sends BrineLin ConMon commands. ComposeDriver hands the factory to
 * the global Dante driver registry, and the factory builds Mp8rDeviceDriver, which gives each
 * audio input name, gain, pad and phantom-power parameters, each of the last three wired to a
 * BrineLinConMonValueManager for that channel index. User changes go through RequestSetState,
 * which sends a command and, when deferral is asked for, holds later requests until 256 ms after
 * the last send. Unit-change messages from the device flow through UnitChangeProcessor into the
 * same parameters and managers, and a licence check sets read-only on every input parameter at
 * build time and on each licence change.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolteRen;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.BrineLinStageBox.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

using PRIRORA.DanteBrineLinVendor.Implementation;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.BrineLinStageBox.Driver
{
	public static class DriverComposer
	{
		private static void RegisterFactories()
		{
			GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(new DeviceDriverFactory[]
			{
				new global::BrineLinStageBox.Driver.Mp8rDeviceDriver.Mp8rDeviceDriverFactory(new global::BrineLinStageBox.Driver.Mp8rDeviceClassification()),
			});
		}
		
		/// <summary>
		/// Entry point for setting up this driver; its only step is registering the factory with
		/// the global Dante registry.
		/// </summary>
		public static void ComposeDriver()
		{
			RegisterFactories();
		}
	}
}

namespace BrineLinStageBox.Driver
{
	#region Utilities

	/// <summary>
	/// The string argument is accepted and discarded, so the attribute carries no data at run time.
	/// </summary>
	class AssemblyInfoAttribute : Attribute
	{
		// ReSharper disable once UnusedParameter.Local
		public AssemblyInfoAttribute(string str)
		{
		}
	}
	#endregion
}



namespace BrineLinStageBox.Driver
{
	class Mp8rDeviceClassification: DanteDeviceClassification
	{
		internal const string DEFAULT_NAME = "MP8R";

		public Mp8rDeviceClassification()
			: base(DEFAULT_NAME)
		{
		}
		
		private const string MANUFACTURER_TOKEN = "Focusrit";
		/// <summary>
		/// Compared with the device's reported model id, together with ManufacturerId, to pick this
		/// classification; the bytes are used as given.
		/// </summary>
		private static readonly Id64 CODE_TOKEN = new Id64(new byte[] { 0, 0, 0, 0, 0, 0, 0, 18 });
		public override string ManufacturerId => MANUFACTURER_TOKEN;
		public override IEnumerable<Id64> ModelIds
		{
			// Exactly one model id is yielded, so this classification covers a single model.
			get { yield return CODE_TOKEN; }
		}
		public override string DefaultName => DEFAULT_NAME;
	}
	
	
	[DeviceClassification(Mp8rDeviceClassification.DEFAULT_NAME, false)]
	[DeviceSpecification(8, 0, 0, 0, 0, 0, ImplementsBrineLinConMonProtocol = true)]
	sealed class Mp8rDeviceDriver : BaseDeviceDriver, IHostsDeviceParameters
	{
		private const string DEFAULT_NAME = Mp8rDeviceClassification.DEFAULT_NAME;

		/// <summary>
		/// Only the nested factory calls this constructor, so every driver comes from CreateDevice
		/// and each one subscribes to licence changes here.
		/// </summary>
		private Mp8rDeviceDriver(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost)
		{
			LicensedFeaturesProviderRegistry.Instance.LicensedFeaturesChanged += OnLicensedFeaturesChanged;
		}
		
		private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource(DEFAULT_NAME+"_DeviceDriver(info)", SourceLevels.Information);
		private static readonly SeverityTraceSource trace = new SeverityTraceSource(DEFAULT_NAME+"_DeviceDriver", SourceLevels.Error);
		
		
		public override SeverityTraceSource Trace => trace;
		public override SeverityTraceSource InfoTrace => infoTrace;


		#region IHostsDeviceParameters
		
		bool IHostsDeviceParameters.CanBeWrittenTo => true;
		Families IHostsDeviceParameters.Family => Families.Dante;
		/// <summary>
		/// Parameter names are built with this prefix, so with DEFAULT_NAME the names start with
		/// "MP8R.".
		/// </summary>
		string IHostsDeviceParameters.ParameterNamePrefix => DEFAULT_NAME+".";
		string IHostsDeviceParameters.ParameterNameSuffix => string.Empty;
		
		#endregion


		/// <summary>
		/// Inputs get their parameters first so the licence pass that follows can set read-only on
		/// them, and only then does the base build run.
		/// </summary>
		protected override void BuildIOParameters()
		{
			var inputs = GetDeviceIOCollection(SubHostId.Audio);
			if (inputs != null)
				inputs.Inputs.ForEach(BuildInputParameters);

			UpdateLicensedReadOnlyState();

			base.BuildIOParameters();
		}
		
		/// <summary>
		/// Reads the current licence state once and applies it to every parameter of every audio
		/// input; when there is no audio collection nothing changes.
		/// </summary>
		private void UpdateLicensedReadOnlyState()
		{
			var helper = new LicenceStateUpdater();
			helper.isLicensed = LicensedFeaturesProviderRegistry.Instance
				.IsFeatureLicensed(PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.BrineLinMP8RStageboxControl);
			
			var inputs = GetDeviceIOCollection(SubHostId.Audio);
			
			if (inputs == null)
				return;
			
			inputs.Inputs.ForEach(helper.ApplyLicenceState);
		}

		/// <summary>
		/// Raised by the registry whenever licensed features change, so the read-only state follows
		/// the licence after build as well.
		/// </summary>
		private void OnLicensedFeaturesChanged(object sender, EventArgs e)
		{
			UpdateLicensedReadOnlyState();
		}

		public override void ProcessUnitChangeMessage(UnitChangeMessage message)
		{
			var helper = new UnitChangeProcessor();
			helper.driver = this;
			helper.message = message;

			// Assumes the message holds a channel block for every input index; a shorter
			// ChannelBlocks array would throw.
			GetDeviceIOCollection(SubHostId.Audio)?.Inputs.ForEach(helper.ProcessInput);
		}

		/// <summary>
		/// Inputs that are not GenericDanteDeviceAudioInputChannel are skipped and get no
		/// parameters; index becomes the channel byte in each command, so an index above 255 would
		/// wrap when cast.
		/// </summary>
		private void BuildInputParameters(DeviceIO deviceIO, int index)
		{
			var input = deviceIO as GenericDanteDeviceAudioInputChannel;

			if (input != null)
			{
				var defaultNameParameter = new StringDeviceParameter(
					this.BuildDeviceParameterContext("DefaultName"));
				
				var nameParameter = new StringDeviceParameter(
					this.BuildDeviceParameterContext("Name"));
				// The name is made read-only with the driver as the key, apart from the licence
				// key LicenceStateUpdater uses.
				nameParameter.UpdateReadOnly(this, true, true);
				
				input.DefaultNameParameter = defaultNameParameter;
				input.NameParameter = nameParameter;
				
				// Gain runs from 10 dB to 65 dB, with 10 as the last argument.
				var gainDeviceParameter = new GainDeviceParameter(
					this.BuildDeviceParameterContext("MicGain"),
					new DecibelRange
					{
						LowerLimitDecibels = 10,
						UpperLimitDecibels = 65
					},
					null,
					10);
				
				((ISupportsConMonValueManager)gainDeviceParameter).ConMonValueManager = new BrineLinConMonValueManager(
					Constants.Command.SetChannelGain,
					ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice,
					(byte)index);
				
				// Pad and phantom power start off (false) and send their own channel commands
				// through separate managers.
				var micPadSwitch = new SwitchDeviceParameter(
					this.BuildDeviceParameterContext("Pad"), false);
				
				((ISupportsConMonValueManager)micPadSwitch).ConMonValueManager = new BrineLinConMonValueManager(
					Constants.Command.SetChannelPad,
					ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice,
					(byte)index);

				var micPhantomPowerSwitch = new SwitchDeviceParameter(
					this.BuildDeviceParameterContext("PhantomPower"), false);
				
				((ISupportsConMonValueManager)micPhantomPowerSwitch).ConMonValueManager = new BrineLinConMonValueManager(
					Constants.Command.SetChannelPhantom,
					ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice,
					(byte)index);


				var parameters = new DeviceParameter[]
				{
					defaultNameParameter,
					nameParameter,
					gainDeviceParameter,
					micPadSwitch,
					micPhantomPowerSwitch
				};
				
				// Done before attaching so the parameters are set up as one group when the input
				// takes them.
				parameters.ConfigureStatePropagationPolicy();
				
				input.AttachParameters(parameters);
			}
		}
		
		
		/// <summary>
		/// Binds the MP8R classification to Mp8rDeviceDriver, so the registry builds this driver
		/// for devices matching that classification.
		/// </summary>
		internal sealed class Mp8rDeviceDriverFactory : DeviceDriverFactory
		{
			private readonly DanteDeviceClassification classification;

			internal Mp8rDeviceDriverFactory(Mp8rDeviceClassification deviceClassification)
			{
				classification = deviceClassification;
			}
			public override DanteDeviceClassification DeviceClassification => classification;
			public override Type DeviceType => typeof (Mp8rDeviceDriver);
			
			protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
			{
				return new Mp8rDeviceDriver(host, indexOnHost);
			}
		}
		
		
		sealed class LicenceStateUpdater
		{
			public bool isLicensed;

			/// <summary>
			/// Each parameter is made read-only under the "BrineLinMP8RLicence" key when unlicensed
			/// and writable under that key when licensed, for all parameters of the input.
			/// </summary>
			internal void ApplyLicenceState(DeviceIO deviceIO, int index)
			{
				foreach (var param in deviceIO.DeviceParameters)
				{
					param.UpdateReadOnly("BrineLinMP8RLicence", !this.isLicensed, true);
				}
			}
		}
		
		
		sealed class UnitChangeProcessor
		{
			public Mp8rDeviceDriver driver;
			public UnitChangeMessage message;

			/// <summary>
			/// For each of gain, pad and phantom, the parameter is found by name and given the
			/// device's value; a missing parameter yields null, so no mark is made and the trace
			/// shows an empty result.
			/// </summary>
			internal void ProcessInput(DeviceIO deviceIO, int index)
			{
				DeviceParameter micGainParam =
					deviceIO.DeviceParameters.FirstOrDefault(IsMicGainParameter);

				// The channel block is picked by input index, so block 0 feeds input 0.
				var micGain = this.message.ChannelBlocks[index].Gain;

				bool? micGainSentToHardware = micGainParam?.ProcessNativeValue(micGain);
				
				if (micGainSentToHardware == true)
				{
					// Only mark that the gain has been set if it was physically sent to the hardware
					(((ISupportsConMonValueManager)micGainParam).ConMonValueManager as BrineLinConMonValueManager)?.MarkReceived(micGain);
				}
				
				trace.TraceInformation($"{index} Gain: {micGain} (set? = {micGainSentToHardware})");

				// ReSharper disable once PossibleMultipleEnumeration
				var micPadParam =
					deviceIO.DeviceParameters.FirstOrDefault(IsPadParameter);
				
				// Any nonzero byte counts as on; for example a MicPad of 2 becomes true.
				bool micPad = this.message.ChannelBlocks[index].MicPad > 0;

				bool? micPadSentToHardware = micPadParam?.ProcessNativeValue(micPad);
				
				if (micPadSentToHardware == true)
				{
					// Only mark that the pad has been set if it was physically sent to the hardware
					(((ISupportsConMonValueManager)micPadParam).ConMonValueManager as BrineLinConMonValueManager)?.MarkReceived(micPad);
				}
				
				trace.TraceInformation($"{index} Pad: {this.message.ChannelBlocks[index].MicPad} (set? = {micPadSentToHardware})");
				
				// ReSharper disable once PossibleMultipleEnumeration
				var micPhantomParam =
					deviceIO.DeviceParameters.FirstOrDefault(IsPhantomPowerParameter);
				
				bool micPhantom = this.message.ChannelBlocks[index].Phantom > 0;

				bool? micPhantomSentToHardware = micPhantomParam?.ProcessNativeValue(micPhantom);

				if (micPhantomSentToHardware == true)
				{
					// Only mark that the phantom power has been set if it was physically sent to the hardware
					(((ISupportsConMonValueManager)micPhantomParam).ConMonValueManager as BrineLinConMonValueManager)?.MarkReceived(micPhantom);
				}

				trace.TraceInformation($"{index} Phantom: {this.message.ChannelBlocks[index].Phantom} (set? = {micPhantomSentToHardware})");
			}
			
			internal bool IsMicGainParameter(DeviceParameter parameter)
			{
				// Matches on the full built name, so a parameter from another driver with the same
				// suffix does not match.
				return parameter.Name.Equals(this.driver.BuildDeviceParameterName("MicGain"));
			}
			internal bool IsPadParameter(DeviceParameter parameter)
			{
				return parameter.Name.Equals(this.driver.BuildDeviceParameterName("Pad"));
			}
			internal bool IsPhantomPowerParameter(DeviceParameter parameter)
			{
				return parameter.Name.Equals(this.driver.BuildDeviceParameterName("PhantomPower"));
			}
		}
		
	}
	

	sealed class BrineLinConMonValueManager : IConMonValueManager
	{
		private readonly BrineLinConMonDevice conMonDevice;
		private readonly Constants.Command command;
		/// <summary>
		/// Null means the command targets the whole device and sends a short value; otherwise it
		/// targets this channel and sends a byte.
		/// </summary>
		private readonly byte? channel;
		
		
		internal BrineLinConMonValueManager(
			Constants.Command command, BrineLinConMonDevice device, byte? channelIndex = null)
		{
			conMonDevice = device;
			this.command = command;
			channel = channelIndex;
		}
		
		
		#region IConMonValueManager

		/// <summary>
		/// Neither thread id is tracked, so both always report null.
		/// </summary>
		int? IConMonValueManager.LastRequestThreadId => null;
		int? IConMonValueManager.ReceivedStateDependencyThreadId => null;

		#endregion

		/// <summary>
		/// A request is pending until a send carries it, or until it turns out to need no send.
		/// </summary>
		private bool HasPendingRequest => requestPending;
		private bool HasSent => lastSentTicks > 0ul;
		private bool HasReceived => lastReceivedTicks > 0ul;

		/// <summary>
		/// Picks whichever of the sent and received values is newer; for example sent at tick 500
		/// and received at tick 700 gives the received value, and with neither it is null.
		/// </summary>
		private object LastKnownValue
		{
			get
			{
				if (HasSent && HasReceived)
				{
					if (lastSentTicks > lastReceivedTicks)
						return lastSentValue;

					return lastReceivedValue;	
				}
				if (HasSent)
					return lastSentValue;
				if (HasReceived)
					return lastReceivedValue;
				
				return null;
			}
		}
		
		
		/// <summary>
		/// Minimum gap after a send before a deferred request is sent.
		/// </summary>
		private const int UpdateDelayMilliseconds = 256;
		
		
		private Task updateTask;
		/// <summary>
		/// Zero ticks means never sent or received, which HasSent and HasReceived rely on.
		/// </summary>
		private ulong lastSentTicks;
		private object lastSentValue;
		private ulong lastReceivedTicks;
		private object lastReceivedValue;
		private bool requestPending;
		private object requestedValue;
		private readonly object sync = new object();
		
		private short ToDeviceValue(object value)
		{
			// We are assuming that the unknown value is a float
			if (value is float)
			{
				var gainValue = (float) value;
				// Only the top is clamped and the cast truncates, so 40.7 becomes 40 and 50000
				// becomes 32767.
				return (short) Math.Min(32767f, gainValue);
			}
			if (value is bool)
			{
				var isPad = (bool) value;
				return isPad ? (short) 1 : (short) 0;
			}

			// There was an unknown value
			return 0;
		}

		private byte ToChannelValue(object value)
		{
			// We are assuming that the unknown value is a float
			if (value is float)
			{
				var gainValue = (float) value;
				// Same rule on a byte scale: 300 becomes 255 and 12.9 becomes 12; only float and
				// bool map to a value, all other types become 0.
				return (byte) Math.Min(255f, gainValue);
			}
			if (value is bool)
			{
				var isPad = (bool) value;
				return isPad ? (byte) 1 : (byte) 0;
			}

			// There was an unknown value
			return 0;
		}

		bool IConMonValueManager.GetLastReceivedState<T>(out T value)
		{
			if (HasReceived)
			{
				var currentValue = lastReceivedValue;
				// A stored value of another type counts as no state, returning false with
				// default(T).
				if (currentValue is T)
				{
					T knownValue = (T)currentValue;
					value = knownValue;
					return true;
				}
			}
			value = default(T);
			return false;
		}

		/// <summary>
		/// Both callers hold sync around this. A request equal to the newest known value is dropped
		/// without a send, and each real send starts a new delay whose end calls this again to
		/// flush a request that came in meanwhile.
		/// </summary>
		private void SendIfChanged()
		{
			object newValue = requestedValue;
			if (HasPendingRequest && !newValue.Equals(LastKnownValue))
			{
				if (channel != null)
				{
					conMonDevice.SendChannelCommand(command, (byte) channel, ToChannelValue(requestedValue));
				}
				else
				{
					conMonDevice.SendDeviceCommand(command, ToDeviceValue(requestedValue));
				}

				lastSentValue = newValue;
				lastSentTicks = EnvironmentEx.TickCount64;
				requestPending = false;
				
				// The continuation runs on the thread pool and takes the lock itself.
				updateTask = Task.Delay(UpdateDelayMilliseconds).ContinueWith(OnUpdateDelayElapsed);
			}
			else if (HasPendingRequest)
			{
				requestPending = false;
			}
		}

		/// <summary>
		/// Records device-reported values so LastKnownValue can prefer a newer reply over an older
		/// send.
		/// </summary>
		public void MarkReceived(object value)
		{
			lastReceivedTicks = EnvironmentEx.TickCount64;
			lastReceivedValue = value;
		}
		
		/// <summary>
		/// The request is stored at once and sent now unless deferral is asked for while a delay is
		/// still running; in that case later requests replace it and the last one is sent when the
		/// delay ends. Always returns true.
		/// </summary>
		bool IConMonValueManager.RequestSetState(object value, bool notify, bool deferWhileBusy)
		{
			lock (sync)
			{
				requestPending = true;
				requestedValue = value;
				if (!deferWhileBusy || updateTask == null || updateTask.IsCompleted)
				{
					SendIfChanged();
				}
			}
			return true;
		}

		/// <summary>
		/// While a request waits to be sent, device reports are not applied, so a queued user
		/// change is not overwritten by an older device state.
		/// </summary>
		bool IConMonValueManager.ShouldApplyReceivedState(object value)
		{
			if (HasPendingRequest)
				return false;
			
			return true;
		}

		/// <summary>
		/// Flushes the request stored during the delay, or clears it if it matches what was last
		/// known.
		/// </summary>
		private void OnUpdateDelayElapsed(Task task)
		{
			lock (sync)
			{
				SendIfChanged();
			}
		}
	}
}
