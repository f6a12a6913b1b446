namespace PRIRORA.GPIO32.Driver
{
	using SolteRen;

	using global::PRIRORA.TempestDante.IODevice;

	/// <summary>
	/// Device classification of the GPIO32 device.
	/// </summary>
	public sealed class DeviceClassification : PriroraDeviceClassification
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceClassification"/> class.
		/// </summary>
		public DeviceClassification()
			: base("GPIO32")
		{
		}

		/// <summary>
		/// Eight bytes make up the 64-bit model id; only the last three are non-zero. Changing any
		/// byte changes which devices this classification matches.
		/// </summary>
		private static readonly Id64 modelId = new Id64(new byte[] { 0, 0, 0, 0, 0, 171, 23, 156 });

		/// <inheritdoc/>
		public override System.Collections.Generic.IEnumerable<Id64> ModelIds
		{
			get
			{
				// Exactly one model id is yielded, so only that model maps to this classification.
				yield return modelId;
			}
		}

		/// <inheritdoc/>
		public override string DefaultName => "PRIRORA-NetIO-SBgpio32";
	}

}
