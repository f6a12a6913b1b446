namespace PRIRORA.VelneVio.Driver.Construction
{
    using System.Collections.Generic;

    using TempestDante.IODevice;
    using SolraLor.Domains;

    using TempestDante.IODevice.Construction;

    /// <summary>
    /// Audio channel builder for the stagebox device drivers
    /// </summary>
    public class DeviceAudioIOBuilder : AudioDeviceIOBuilder<AudioInputChannelDriver, AudioOutputChannelDriver>
	{
		#region Private Fields

		private readonly IHostsSerialConnection serialConnectionHost;

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceAudioIOBuilder"/> class.
		/// </summary>
		/// <param name="serialConnectionHost">
		/// The serialConnectionHost.
		/// </param>
		public DeviceAudioIOBuilder(IHostsSerialConnection serialConnectionHost)
		{
			this.serialConnectionHost = serialConnectionHost;
		}

		#endregion Public Constructors

		#region Protected Methods

		/// <inheritdoc/>
		protected override IEnumerable<AudioInputChannelDriver> BuildInputChannels(Slot slot)
		{
			// Input numbering begins at 1, and InputCount decides how many inputs are built.
			return AudioInputChannelDriver.BuildRange(slot, 1, InputCount, this.serialConnectionHost);
		}

		/// <inheritdoc/>
		protected override IEnumerable<AudioOutputChannelDriver> BuildOutputChannels(Slot slot)
		{
			// Outputs also begin at 1, so an input and an output can share the same number.
			return AudioOutputChannelDriver.BuildRange(slot, 1, OutputCount, this.serialConnectionHost);
		}

		#endregion Protected Methods
	}
}
