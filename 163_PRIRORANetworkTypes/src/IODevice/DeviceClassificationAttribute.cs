using System;


namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// An attribute class for decorating I/O device types with friendly names.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class DeviceClassificationAttribute : Attribute
	{
		private readonly Classification m_classification;

		/// <summary>
		/// Creates a DeviceClassificationAttribute with the specified name.
		/// </summary>
		/// <param name="title"> The device's friendly name.</param>
		/// <param name="daisyChainable"> Flag indicating if the device can be daisy chained.</param>
		public DeviceClassificationAttribute(string title, bool daisyChainable = false)
		{
			// The attribute builds its Classification once, so every read of the property returns
			// the same instance.
			m_classification = new Classification(title, daisyChainable);
		}

		/// <summary>
		/// Device Classification of the associated device
		/// </summary>
		public Classification Classification
		{
			get { return m_classification; }
		}
	}
}
