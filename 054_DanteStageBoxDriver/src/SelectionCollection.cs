/*
 * Adds an AUTOGAIN console command that starts or stops a single gain sweep programme over chosen
 * stage boxes. Execute parses the arguments, picks devices by name or takes all of them, creates
 * the programme, applies any given sweep settings through its setters, and then starts it. The
 * stop switch stops and disposes the programme. Only one programme exists at a time, held in a
 * field.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using ICommand = PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Command which runs a programme of automatic gain sweeps across Stage Box devices.
	/// </summary>
	[System.ComponentModel.Composition.Export(typeof(ICommand))]
	internal sealed class SelectionCollection : ICommand
	{
		#region Constants
		private const string commandName			   = "AUTOGAIN";
		private const string commandDescription		   = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
		private const string devicesArgument           = "Devices";
		private const string stopArgument			   = "Stop";
		private const string sweepDurationArgument     = "Sweep duration ms";
		private const string stepCountArgument         = "TX period";
		private const string lowGainArgument		   = "Low gain";
		private const string highGainArgument		   = "High gain";
		#endregion

		#region Fields
		[System.ComponentModel.Composition.Import]
		private DevicesHost devicesHost;
		/// <summary>
		/// Null when no programme is running; set in Execute and cleared by StopProgramme.
		/// </summary>
		private RegistryInfo programme;
		#endregion

		/// <summary>
		/// Filtered again on each access, so it reflects the host's devices at that moment.
		/// </summary>
		private System.Collections.Generic.IEnumerable<PartitionEventArgs> StageBoxes => devicesHost.HostedDevices.OfType<PartitionEventArgs>();

		public void AddToLevel(CmdLevel level)
		{
			level.AddCmd(new Cmd(commandName,
				commandDescription,
				Execute,
				new OptionalArgument(devicesArgument, "Names of Stagebox devices whose gains are to be automated."),
				new SwitchArgument('s', stopArgument, "Stops any programme currently running."),
				new SwitchValueArgument('d', sweepDurationArgument, "Duration, in ms, of each complete gain sweep."),
				new SwitchValueArgument('c', stepCountArgument, "Number of steps during a sweep."),
				new SwitchValueArgument('l', lowGainArgument, "Low gain, in dB, to start each sweep at."),
				new SwitchValueArgument('h', highGainArgument, "High gain, in dB, to sweep to and back down from.")));
		}

		private void Execute(UserArgumentValues args)
		{
			// The stop switch takes priority over every other argument, which is then ignored.
			if (args.ArgumentIsPresent(stopArgument))
			{
				StopProgramme();
				return;
			}
			if (programme != null)
			{
				Console.WriteLine("Programme already underway.");
				return;
			}
			PartitionEventArgs[] selectedDevices = GetSelectedDevices(args);
			// Null means the names could not be parsed, and the reason has already been printed.
			if (selectedDevices == null)
				return;
			if (selectedDevices.Length == 0)
			{
				Console.WriteLine("No matching devices found.");
				return;
			}
			Console.WriteLine("Using devices: {0}", selectedDevices.Select(device => device.Name).AsString(false, true, " "));
			// The programme is created before the optional settings, so each setter applies its
			// own checks and gain adjustments; if a setting is rejected, the field is reset and
			// nothing starts.
			programme = new RegistryInfo(selectedDevices);
			int sweepDuration;
			if (args.GetInt32ValueForArgument(sweepDurationArgument, out sweepDuration))
			{
				// A negative int would become a huge uint here, so negatives are refused first.
				if (sweepDuration < 0)
				{
					Console.WriteLine("Sweep duration must not be negative.");
					programme = null;
					return;
				}
				programme.GenerateContext = (uint)sweepDuration;
			}
			int stepCount;
			if (args.GetInt32ValueForArgument(stepCountArgument, out stepCount))
				programme.ListBuilder = (uint)stepCount;
			double lowGain;
			if (args.GetDoubleValueForArgument(lowGainArgument, out lowGain))
				programme.ClosePage = (float)lowGain;
			// High gain is applied after low gain, so if both would close the 1 dB gap, the high
			// value wins: low 5 then high 3 leaves low 2 and high 3.
			double highGain;
			if (args.GetDoubleValueForArgument(highGainArgument, out highGain))
				programme.NavigateCondition = (float)highGain;
			programme.ToggleContext();
		}

		private void StopProgramme()
        {
			if (programme == null)
			{
				Console.WriteLine("No programme underway.");
				return;
			}
			programme.OrderWindow();
			// The programme is disposed after stopping, which releases its timer.
			programme.Dispose();
			programme = null;
			Console.WriteLine("Programme stopped.");
		}

		private PartitionEventArgs[] GetSelectedDevices(UserArgumentValues args)
		{
			string names;
			if (!args.GetValueForArgument(devicesArgument, out names))
			{
				// Without a devices argument, every hosted stage box is used.
				return StageBoxes.ToArray();
			}
			// The input "A, B" gives the names A and B; only spaces are trimmed.
			string[] deviceNames = names.Split(',').Select(name => name.Trim(' ')).ToArray();
			if (deviceNames.Length == 0)
			{
				Console.WriteLine("Unable to determine any device names.");
				return null;
			}
			Console.WriteLine("Using device names: {0}", deviceNames.AsString(false, true, " "));
			// Unmatched names are dropped, and a repeated name yields the same device twice.
			return deviceNames.Select(FindDevice).WhereNotNull().ToArray();
		}

		/// <summary>
		/// Names are compared exactly and case-sensitively; the first matching stage box is
		/// returned, or null if none matches.
		/// </summary>
		private PartitionEventArgs FindDevice(string name) => StageBoxes.FirstOrDefault(device => device.Name == name);
	}
}
