namespace Blacklight.GenericControl
{
	using PRIRORA.Blacklight;

	/// <summary>Controls the Blacklight functionality of a secondary Blacklight port.</summary>
	class SecondaryBlacklightController : PaneToken
	{
		/// <summary>
		/// A secondary port gets only the base control behaviour, with no device type functions or
		/// MADI handling.
		/// </summary>
		public SecondaryBlacklightController(SecondaryBlacklightPortDriver ioManager)
			: base(ioManager)
		{
		}
	}
}
