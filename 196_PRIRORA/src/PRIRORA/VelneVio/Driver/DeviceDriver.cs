/*
 * Serves as the shared base driver for the stagebox devices. It keeps the connection address in a
 * device parameter instead of a field, so reads, writes, saved configuration and change events all
 * go through that parameter. Once IO is built and registered, it subscribes to that parameter so
 * that any change to the address reaches HandleConnectionAddressChanged. Connection state changes
 * are also copied into a status parameter. The driver passes itself to DeviceAudioIOBuilder as the
 * serial connection host, so the channels' serial parameters are registered with this driver.
 */
namespace PRIRORA.VelneVio.Driver
{
	using System;

	using PRIRORA.IODevice;
	using PRIRORA.IODevice.Parameter;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.Severity;
	using PRIRORA.RenveliaDanteDevice;
	using PRIRORA.TempestDante.IODevice.Construction;
	using PRIRORA.TempestDante.IODevice.Control;
	using PRIRORA.TempestDante.IODevice.Snapshotting;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Base device driver for the stagebox devices
	/// </summary>
	public abstract class DeviceDriver : RenveliaDanteDevice.DeviceDriver, IHostsDeviceParameters
	{
        #region Protected Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDriver"/> class.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="indexOnHost">
        /// Index on host.
        /// </param>
        protected DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        #endregion Protected Constructors

        #region Protected Properties

        /// <inheritdoc/>
        protected override string ConnectionAddress
		{
			set
			{
				// If the address parameter is not found, the write is dropped without an error.
				this.GetConnectionAddressParameter()?.RequestSet(value);
			}

			get
			{
				// Returns null when the parameter is missing, and HasConfigData then reports
				// false.
				return this.GetConnectionAddressParameter()?.FormattedValue;
			}
		}

		/// <inheritdoc/>
		public override bool HasConfigData
		{
			// A null, empty or whitespace-only address counts as having no configuration.
			get { return !string.IsNullOrWhiteSpace(this.ConnectionAddress); }
		}

		#endregion Protected Properties

		#region Public Methods

		/// <inheritdoc/>
		public override DanteDeviceConfigurationMemento BuildConfigData()
		{
			// Saves format version 1 together with the current address and port.
			var data = new SerialDanteDeviceConfigurationMemento
			{
				DataVersion = 1,
				ConnectionAddress = this.ConnectionAddress,
				ConnectionPort = this.ConnectionPort
			};

			return data;
		}

		/// <inheritdoc/>
		public override void LoadConfigData(DanteDeviceConfigurationMemento data)
		{
			// A memento of any other type is ignored, and the current address stays as it is.
			if (data is SerialDanteDeviceConfigurationMemento configData)
			{
				// Only the address is applied from the loaded data.
				this.GetConnectionAddressParameter()?.RequestSetValue(configData.ConnectionAddress);
			}
		}

		#endregion Public Methods

		#region Protected Methods

		/// <inheritdoc/>
		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			// Passes this driver as the serial connection host for every channel that is built.
			return new Construction.DeviceAudioIOBuilder(this);
		}

		/// <inheritdoc/>
		protected override void HandleBuiltAndRegisteredIO()
		{
			StringDeviceParameter connectionAddressParameter = this.GetConnectionAddressParameter();
			// The parameter must exist by this point, because the next line subscribes to its
			// event without a null check.
			PriroraAssert.Assert(connectionAddressParameter != null, "ConnectionAddress Parameter not found.");
			connectionAddressParameter.ValueUpdated += this.ConnectionAddressParameterOnValueUpdated;

			// The subscription is made before the base handling runs.
			base.HandleBuiltAndRegisteredIO();
		}

		/// <inheritdoc/>
		protected override void BuildIOParameters()
		{
			// Each channel builds its own parameters; these devices have no local ownership.
			this.DanteDeviceIO.ForEach(channel => channel.BuildParameters(null));
		}

		/// <inheritdoc/>
		protected override void BuildDeviceParameters()
		{
			// Intentionally empty
		}

		/// <inheritdoc/>
		protected override void HandleConnectionStateChanged(bool isConnected)
		{
			// The status parameter is updated before the base class reacts to the change; a
			// missing status parameter is skipped.
			this.GetConnectionStatusParameter()?.RequestSetValue(isConnected);
			base.HandleConnectionStateChanged(isConnected);
		}

		/// <summary>
		/// Ignores the sender and the new value and lets HandleConnectionAddressChanged respond to
		/// the change.
		/// </summary>
		private void ConnectionAddressParameterOnValueUpdated(object sender, ParameterValueUpdatedEventArgs<string> e)
		{
			this.HandleConnectionAddressChanged();
		}

		#endregion Protected Methods

		#region Explicitly defined interface implementations

		/// <inheritdoc/>
		bool IHostsDeviceParameters.CanBeWrittenTo
		{
			get { return true; }
		}

		/// <inheritdoc/>
		Families IHostsDeviceParameters.Family
		{
			get { return Families.UserInterfaceParameters; }
		}

		/// <inheritdoc/>
		string IHostsDeviceParameters.ParameterNamePrefix
		{
			// Device-level parameter names get this prefix, apart from the per-channel
			// "VelneVio.AudioInput." and "VelneVio.AudioOutput." prefixes.
			get { return "VelneVio.Device."; }
		}

		/// <inheritdoc/>
		string IHostsDeviceParameters.ParameterNameSuffix
		{
			// An empty suffix adds nothing to the end of parameter names.
			get { return string.Empty; }
		}

		#endregion Explicitly defined interface implementations
	}
}
