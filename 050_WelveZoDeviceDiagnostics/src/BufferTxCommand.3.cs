using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;


namespace WelveZo.Device.Diagnostics
{
	/// <summary>
	/// Class that handles processing console input.
	/// </summary>
	[Export(typeof(Command))]
	internal sealed class BufferTxCommand : Command
	{
		/// <summary>
		/// Property to describe the TX buffering command building for the Dante console commands
		/// <returns>A Cmd built with the required context.</returns>
		/// </summary>
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("BUFFERTX", "Configures TX buffering on PRIRORA ConMon devices.", 
					this.OnCommand,									// Handler
					new MandatoryArgument("device", "Exact name (case-sensitive) of the device to configure."),		// Mandatory
					new MandatoryArgument("state", "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."));		// Mandatory
			}
		}

		/// <summary>
		/// Starts or stops TX buffering on the named device.
		/// <param name="arguments">The user arguments given to the command.</param>
		/// </summary>
		private void OnCommand(UserArgumentValues arguments)
		{
			// Both arguments are mandatory; if either cannot be read the command returns without
			// printing anything.
			if(!arguments.GetValueForArgument("device", out string input_channel))
			    return;

			if(!arguments.GetBoolValueForArgument("state", out var state))
			    return;

		    // Unlike the other commands, matching here is exact and case-sensitive, so a name
		    // fragment resolves to nothing.
		    var found = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>()
			    .Where(x => String.Equals(x.Name, input_channel)).ToArray();

		    if(found.Length == 0)
		    {
		        Console.WriteLine("Failed to resolve \"{0}\" to a device.", input_channel);
		        return;
		    }

		    // More than one device can share the exact name, and each is changed and reported
		    // separately.
		    foreach(RenraTroDevice device in found)
		    {
		        var state_manipulator = device.TxBuffer;

		        // This command object is passed as the requester, so the buffer can pair the stop
		        // with the start that came from the console.
		        var change_OK = state ? state_manipulator.StartBuffering(this) :
		            state_manipulator.StopBuffering(this);

		        // The result of each start or stop is printed, so a failure on one device does not
		        // stop the loop for the rest.
		        Console.WriteLine("{0} set TX buffering state to {1} for {2}.",
			        change_OK ? "Successfully " : "Failed to ", state, device);
		    }
		}
	}
}
