namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Event argument for providing a <see cref="PhysicalPortMode"/> value with an associated ip port.
	/// </summary>
	public class PhysicalPortModeEventArgs : EnumValueEventArgs<PhysicalPortMode>
	{
		/// <summary>
		/// Only the enum value is taken from the given args; the port number is supplied
		/// separately.
		/// </summary>
		public PhysicalPortModeEventArgs(EnumValueEventArgs<PhysicalPortMode> mode, int portNumber) : base(mode.EnumValue)
		{
			PortNumber = portNumber;
		}

		public int PortNumber
		{
			get;
		}
	}
}
