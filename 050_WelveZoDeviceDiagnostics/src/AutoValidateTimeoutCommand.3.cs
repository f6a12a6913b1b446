using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;


namespace WelveZo.Device.Diagnostics
{
	/// <summary>
	/// Class that handles processing console input.
	/// </summary>
	[Export(typeof(Command))]
	internal sealed class AutoValidateTimeoutCommand : Command
	{
		/// <summary>
		/// Property to describe the timeout command building for the Dante console command.
		/// <returns>A Cmd built with the required context.</returns>
		/// </summary>
		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd("AutoVALidateTimeout", "Timeout for PRIRORA ConMon device Auto Validation.", 
					this.OnCommand, 											// Handler
					new OptionalArgument("timeout", "New timeout value in milliseconds. (Otherwise, will display current value"));		// Optional
			}
		}

		/// <summary>
		/// Sets or displays the auto validation timeout.
		/// <param name="arguments">The user arguments given to the command.</param>
		/// </summary>
		private void OnCommand(UserArgumentValues arguments)
		{
		    // Without a parsable timeout argument the command only reports the current value, so
		    // it never changes the setting by accident.
		    if(arguments.GetUInt32ValueForArgument("timeout", out var timeout))
		    {
		        // The timeout is a single value on TxManagerController, not set per device, so it
		        // applies to all devices.
		        TxManagerController.SetAutoValidateTimeout(timeout);
				Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeout);
		    }
			else
			{
				var current = TxManagerController.GetAutoValidateTimeout();
				Console.WriteLine("Current Auto Validation Timeout: {0} ms.", current);
			}
		}
	}
}
