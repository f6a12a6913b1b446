/*
 * Represents one audio output channel of a stagebox. It builds only two device parameters, a
 * default name and a name, and has no gain or switch controls. The constructor is private, so
 * instances can be created only through BuildRange, which numbers the channels consecutively and
 * gives them one shared serial connection host. DefaultNameParameter and NameParameter return null
 * until BuildParameters has run.
 */
namespace PRIRORA.VelneVio.Driver
{
	using System;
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
	/// An audio output channel
	/// </summary>
	public class AudioOutputChannelDriver : AudioOutputChannel
	{
        #region Private Fields

        /// <summary>
        /// Static, so every output channel instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ANI22.Driver.AudioOutputChannelDriver");

        /// <summary>
        /// Both name fields are assigned only in BuildParameters.
        /// </summary>
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;
        /// <summary>
        /// Kept only so that the SerialConnectionHost property can return it; no parameter built in
        /// this class registers it.
        /// </summary>
        private readonly IHostsSerialConnection serialConnectionHost;

        #endregion Private Fields

        #region Private Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioOutputChannelDriver"/> class.
        /// </summary>
        /// <param name="slot">Audio slot</param>
        /// <param name="number">
        /// The channel number.
        /// </param>
        /// <param name="serialConnectionHost">
        /// The serialConnectionHost.
        /// </param>
        private AudioOutputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
			: base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Output))
        {
            // Stored as given, without a check.
            this.serialConnectionHost = serialConnectionHost;
        }

        #endregion Private Constructors

        #region Public Methods

        /// <summary>
        /// Builds the specified <paramref name="count"/> number of <see cref="T:AudioOutputChannelDriver"/> objects.
        /// </summary>
        /// <param name="slot">Audio slot</param>
        /// <param name="firstIONumber">The number of the first channel in the range</param>
        /// <param name="count">The total number in the range</param>
        /// <param name="serialConnectionHost">
        /// The serialConnectionHost.
        /// </param>
        /// <returns>An array of <see cref="AudioOutputChannelDriver"/> objects</returns>
        public static AudioOutputChannelDriver[] BuildRange(
			Slot slot,
			ushort firstIONumber,
			ushort count,
			IHostsSerialConnection serialConnectionHost)
		{
			// Every channel in the range is built on this one slot.
			PriroraAssert.Assert(slot != null, "slot != null");

			// Enumerable.Range yields firstIONumber up to firstIONumber + count - 1, so first 1
			// and count 2 gives channels 1 and 2, and a count of 0 gives an empty array. ushort
			// values widen to int, so the end value cannot overflow.
			AudioOutputChannelDriver[] returnValue = Enumerable.Range(firstIONumber, count)
				.Select(number => new AudioOutputChannelDriver(slot, number, serialConnectionHost)).ToArray();

			// Checks that each requested channel number produced one driver and that none of them
			// is null.
			PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
			return returnValue;
		}

		/// <inheritdoc/>
		public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
		{
			// Gathers the parameters so that the propagation policy and attachment are each
			// applied once to the whole set.
			List<DeviceParameter> newDeviceParameters = new List<DeviceParameter>();

			var defaultNameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("DefaultName"));
			newDeviceParameters.Add(defaultNameParameter);

			var nameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
			newDeviceParameters.Add(nameParameter);

			// Changes the read-only state of Name before it is attached, as the input channel
			// does.
			nameParameter.UpdateReadOnly(this, true, true);

			this.defaultNameParameter = defaultNameParameter;
			this.nameParameter = nameParameter;

			// Runs after both parameters are in the list, so both are covered.
			newDeviceParameters.ConfigureStatePropagationPolicy();

			this.AttachParameters(newDeviceParameters.ToArray());
			// Runs after the fields are set and the parameters are attached.
			this.RefreshDefaultName();

			// The base class builds its part after the channel's own parameters are attached.
			base.BuildParameters(localOwnershipParameter);
		}

		/// <inheritdoc/>
		protected override string ParameterNamePrefix
		{
			// Gives output parameter names a prefix distinct from the input channels'
			// "VelneVio.AudioInput.".
			get { return "VelneVio.AudioOutput."; }
		}

		/// <inheritdoc/>
		public override SeverityTraceSource Trace
		{
			get { return trace; }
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

        /// <summary>
        /// Returns the host passed to the constructor.
        /// </summary>
        public IHostsSerialConnection SerialConnectionHost
        {
            get { return this.serialConnectionHost; }
        }

        #endregion Public Methods
    }
}
