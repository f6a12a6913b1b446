/*
 * Adds a BUFFERTX console command that turns TX buffering on or off for every device whose name
 * exactly matches the given name. Execute reads the device name and a boolean state, stops quietly
 * if either cannot be read, and then calls StartBuffering or StopBuffering on each matching
 * device's TxBuffer. It prints one result line per device, or a single message when no device has
 * that name.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using System.ComponentModel.Composition;
using System.Linq;

namespace WelveZo.Device.Diagnostics
{
	[Export (typeof(Command))]
	sealed class BufferTxCommand : Command
	{
		/// <summary>
		/// These names are used both to declare the arguments in BuildCmd and to read their values
		/// in Execute, so the two uses must match.
		/// </summary>
		private const string deviceArgument = "device";
		private const string stateArgument = "state";

		[Import]
		public ILooksUpDevices DevicesLookup { get; private set; }

		public BufferTxCommand ()
		{
		}

		#region implemented abstract members of Command

		public override CmdBase BuildCmd
		{
			get
			{
				return new Cmd (
					"BUFFERTX",
					"Configures TX buffering on PRIRORA ConMon devices.",
					Execute,
					new MandatoryArgument (deviceArgument, "Exact name (case-sensitive) of the device to configure."),
					new MandatoryArgument (stateArgument, @"Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted.")
				);
			}
		}

		void Execute (UserArgumentValues args)
		{
			string deviceName;
			if (!args.GetValueForArgument (deviceArgument, out deviceName))
			{
				return;
			}
			bool activeState;
			if (!args.GetBoolValueForArgment (stateArgument, out activeState))
			{
				return;
			}

			// string.Equals is an ordinal, case-sensitive comparison; if several devices share the
			// exact name, all of them are configured.
			var devices = DevicesLookup.AllDevices.Where (device => string.Equals (device.Name, deviceName)).ToArray ();
			if (devices.Length == 0)
			{
				System.Console.WriteLine (@"Failed to resolve ""{0}"" to a device.", deviceName);
				return;
			}

			foreach (var device in devices)
			{
				var txBuffer = device.TxBuffer;
				// The command passes itself to the buffer call, and only the returned boolean
				// decides which prefix the report line gets.
				bool resultOfBuffering = activeState ? txBuffer.StartBuffering (this) : txBuffer.StopBuffering (this);
				System.Console.WriteLine (@"{0} set TX buffering state to {1} for {2}.", resultOfBuffering ? @"Successfully " : @"Failed to ", activeState, device);
			}
		}

		#endregion
	}
}
