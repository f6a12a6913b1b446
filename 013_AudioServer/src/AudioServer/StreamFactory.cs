using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.SystemTime;

namespace AudioServer
{
	// Sets the NTP server IP address.
	internal class StreamFactory : TextGenericFunction
	{
		private static readonly TextValueEventArgs defaultValue = new TextValueEventArgs("IP unset");
		private static readonly string[] legends = { "NtpI", "Ntp server IP" };

		/// <summary>
		/// The address is kept in console storage, so it is restored along with the rest of the
		/// console settings.
		/// </summary>
		public StreamFactory(FunctionId functionId) : base(defaultValue, false)
		{
			SetFunctions(new TextGenericAssignerFunction(functionId, legends, this),
				new ConsoleStorageGenericStorage(this),
				new NoGenericGrouping(this));
		}

		/// <summary>
		/// Hands the text over unchanged; "IP unset" reaches the manager if no address was ever
		/// entered.
		/// </summary>
		protected override void UpdateHardware()
		{
			// if we made it this far then we must have a decent ip address
			SystemTimeManager.TheInstance.NtpServerIpAddress = CurrentTextValue.TxtValue;
		}
	}
}
