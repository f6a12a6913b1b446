/*
 * Represents one audio input channel of a stagebox and builds its device parameters: a default
 * name, a name, a microphone gain from 0 to 51 dB and a phantom power switch. The gain and phantom
 * power parameters carry a serial command text that starts with the channel number, and both are
 * registered with the serial connection host given at construction. BuildRange creates a run of
 * consecutively numbered channels that all share one host. DefaultNameParameter and NameParameter
 * stay null until BuildParameters has run.
 */
namespace PRIRORA.VelneVio.Driver
{
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.IODevice.Parameter;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.NetworkTypes;
	using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.Severity;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;
	using PRIRORA.TempestDante.IODevice.Control;
	using PRIRORA.TempestDante.IODevice.Ownership.Control;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// An audio input channel
	/// </summary>
	public class AudioInputChannelDriver : AudioInputChannel
	{
		#region Private Fields

		/// <summary>
		/// Static, so every input channel instance writes to the same trace source.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ANI22.Driver.AudioInputChannelDriver");

		/// <summary>
		/// Set once in the constructor and handed to each serial-backed parameter when
		/// BuildParameters runs.
		/// </summary>
		private readonly IHostsSerialConnection serialConnectionHost;

		/// <summary>
		/// Assigned only in BuildParameters, so it stays null before that call.
		/// </summary>
		private StringDeviceParameter defaultNameParameter;

		private StringDeviceParameter nameParameter;

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioInputChannelDriver"/> class.
		/// </summary>
		/// <param name="slot">Audio slot</param>
		/// <param name="number">
		/// The channel number.
		/// </param>
		/// <param name="serialConnectionHost">
		/// The serialConnectionHost.
		/// </param>
		public AudioInputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
			: base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Input))
		{
			// Stored as given; nothing talks to the host until BuildParameters registers it with
			// the serial parameters.
			this.serialConnectionHost = serialConnectionHost;
		}

		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Builds the specified <paramref name="count"/> number of <see cref="AudioInputChannelDriver"/> objects.
		/// </summary>
		/// <param name="slot">Audio slot</param>
		/// <param name="firstIONumber">The number of the first channel in the range</param>
		/// <param name="count">The total number in the range</param>
		/// <param name="serialConnectionHost">
		/// The serialConnectionHost.
		/// </param>
		/// <returns>
		/// An array of <see cref="AudioInputChannelDriver"/> objects
		/// </returns>
		public static AudioInputChannelDriver[] BuildRange(
			Slot slot,
			ushort firstIONumber,
			ushort count,
			IHostsSerialConnection serialConnectionHost)
		{
			// Every channel in the range is built on this one slot.
			PriroraAssert.Assert(slot != null, "slot != null");

			// Enumerable.Range yields firstIONumber up to firstIONumber + count - 1, so first 1
			// and count 4 gives channels 1, 2, 3 and 4, and a count of 0 gives an empty array.
			// Both arguments are ushort and widen to int, so the largest possible end value still
			// fits.
			AudioInputChannelDriver[] returnValue = Enumerable.Range(firstIONumber, count)
				.Select(number => new AudioInputChannelDriver(slot, number, serialConnectionHost)).ToArray();

			// Checks that every requested channel number produced exactly one driver.
			PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");
			return returnValue;
		}

		/// <inheritdoc/>
		public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
		{
			// All parameters are gathered here so that the propagation policy and AttachParameters
			// are each applied once to the full set.
			List<DeviceParameter> newDeviceParameters = new List<DeviceParameter>();

			var defaultNameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("DefaultName"));
			newDeviceParameters.Add(defaultNameParameter);

			var nameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
			newDeviceParameters.Add(nameParameter);

			// Changes the read-only state of the Name parameter right after it is created, before
			// it is attached.
			nameParameter.UpdateReadOnly(this, true, true);

			// The fields are set only after both parameters exist, so the overriding properties
			// expose the same instances that are attached below.
			this.defaultNameParameter = defaultNameParameter;
			this.nameParameter = nameParameter;

			// The command text starts with the channel number, so channel 3 sends "3 AUDIO_GAIN".
			var micLevelParameter = new GainSerialDeviceParameter(
				this.BuildDeviceParameterContext("MicGain"),
				$"{this.Number} AUDIO_GAIN",
				new DecibelRange
				{
					LowerLimitDecibels = 0,
					UpperLimitDecibels = 51
				},
				0);

			newDeviceParameters.Add(micLevelParameter);
			// Without this registration the gain parameter has no serial host to send its command
			// through.
			micLevelParameter.RegisterSerialConnectionHost(this.SerialConnectionHost);
			micLevelParameter.Colour = LedColourType.Green;
			micLevelParameter.IsSnapshottable = true;

			// The command text for channel 2 is "2 PHANTOM_PWR_ENABLE".
			var phantomPowerParameter = new BoolSerialDeviceParameter(
				this.BuildDeviceParameterContext("PhantomPower"),
				$"{this.Number} PHANTOM_PWR_ENABLE",
				"on",
				"off");

			newDeviceParameters.Add(phantomPowerParameter);
			phantomPowerParameter.RegisterSerialConnectionHost(this.SerialConnectionHost);
			phantomPowerParameter.IsSnapshottable = true;

			// Runs after the last parameter is added, so every parameter in the list is covered.
			newDeviceParameters.ConfigureStatePropagationPolicy();

			this.AttachParameters(newDeviceParameters.ToArray());
			// Runs after the fields are set and the parameters are attached, so the default name
			// parameter it can reach is already in place.
			this.RefreshDefaultName();

			// The base class builds its own part last, after the channel's parameters are
			// attached.
			base.BuildParameters(localOwnershipParameter);
		}

		/// <inheritdoc/>
		public override StringDeviceParameter DefaultNameParameter
		{
			get { return this.defaultNameParameter; }
		}

		/// <inheritdoc/>
		public override StringDeviceParameter NameParameter
		{
			get { return this.nameParameter; }
		}

        public IHostsSerialConnection SerialConnectionHost
        {
            get { return this.serialConnectionHost; }
        }

        #endregion Public Methods

        #region Protected Properties

        /// <inheritdoc/>
        protected override string ParameterNamePrefix
		{
			get { return "VelneVio.AudioInput."; }
		}

		/// <inheritdoc/>
		public override SeverityTraceSource Trace
		{
			// Returns the static source shared by all input channels.
			get { return trace; }
		}

		#endregion Protected Properties
	}
}
