namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Event argument for providing a <see cref="BlacklightPortMode"/> value with an associated ip port.
	/// </summary>
	public class BlacklightPortModeEventArgs : EnumValueEventArgs<BlacklightPortMode>
	{
		/// <summary>
		/// Only the enum value is taken from the given args; the port number is supplied
		/// separately.
		/// </summary>
		public BlacklightPortModeEventArgs(EnumValueEventArgs<BlacklightPortMode> mode, int portNumber) : base(mode.EnumValue)
		{
			PortNumber = portNumber;
		}

		public int PortNumber
		{
			get;
		}
	}
}
