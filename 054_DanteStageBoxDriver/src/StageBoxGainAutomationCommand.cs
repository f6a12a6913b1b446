/*
 * Adds the AUTOGAIN command, which starts or stops a gain sweep programme held by the command
 * itself. A run picks the target devices, builds the programme, applies any switch values and
 * starts it. The programme then keeps going on its own timer until a later call with the stop
 * switch stops and disposes it. One field holds it, so only one programme can exist at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	[Export(typeof(ICommand))]
	internal sealed class StageBoxGainAutomationCommand : ICommand
	{
		private const string CommandName = "AUTOGAIN";
		private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";

		private const string DevicesArgument = "Devices";
		private const string StopArgument = "Stop";
		private const string SweepDurationArgument = "Sweep duration ms";
		private const string TxPeriodArgument = "TX period";
		private const string LowGainArgument = "Low gain";
		private const string HighGainArgument = "High gain";

		/// <summary>
		/// Null while no programme exists. RunProgramme sets it and StopProgramme clears it.
		/// </summary>
		private AutomatedGainChangeProgramme programme;

		private IEnumerable<ContextQueueConditionSet> StageBoxes
		{
			get { return DevicesHost.Instance.HostedDevices.OfType<ContextQueueConditionSet>(); }
		}

		public void AddToLevel(CmdLevel level)
		{
			level.AddCmd(
				new Cmd(CommandName
					, CommandDescription
					, RunProgramme
					, new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated.")
					, new SwitchArgument('s', StopArgument, "Stops any programme currently running.")
					, new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep.")
					, new SwitchValueArgument('c', TxPeriodArgument, "Number of steps during a sweep.")
					, new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at.")
					, new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")));
		}

		private void RunProgramme(UserArgumentValues arguments)
		{
			// The stop switch overrides every other argument, so a call that includes it never
			// starts a new programme.
			if (arguments.ArgumentIsPresent(StopArgument))
			{
				StopProgramme();
				return;
			}

			if (programme != null)
			{
				Console.WriteLine("Programme already underway.");
				return;
			}

			// Null means no names could be parsed or none matched a hosted device.
			ContextQueueConditionSet[] devices = GetDevices(arguments);

			if (devices == null) return;

			Console.WriteLine("Using devices: {0}", devices.Select(device => device.Name).AsString(false, true, " "));
			programme = new AutomatedGainChangeProgramme(devices);

			int sweepDuration;
			// Negative values are skipped, and the programme's default is kept.
			if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out sweepDuration) && sweepDuration >= 0) programme.SweepDurationMs = (uint)sweepDuration;

			int stepCount;
			if (arguments.GetInt32ValueForArgument(TxPeriodArgument, out stepCount) && stepCount >= 0) programme.StepCount = (uint)stepCount;

			double lowGain;
			// The low gain is applied before the high gain, and each setter moves the other bound
			// to keep them at least 1 apart. With -l 5 -h 3, high first jumps to 6, then setting 3
			// pulls low down to 2, which gives a 2 to 3 sweep.
			if (arguments.GetDoubleValueForArgument(LowGainArgument, out lowGain)) programme.LowGain = (float)lowGain;

			double highGain;
			if (arguments.GetDoubleValueForArgument(HighGainArgument, out highGain)) programme.HighGain = (float)highGain;

			programme.Start();
		}

		private void StopProgramme()
		{
			if (programme == null)
			{
				Console.WriteLine("No programme underway.");
				return;
			}

			programme.Stop();
			programme.Dispose();
			programme = null;

			Console.WriteLine("Programme stopped.");
		}

		private ContextQueueConditionSet[] GetDevices(UserArgumentValues arguments)
		{
			string deviceNames;

			// With no device names given, every hosted stage box is used. If none are hosted, this
			// is an empty array rather than null, so a programme still starts with nothing to
			// drive.
			if (!arguments.GetValueForArgument(DevicesArgument, out deviceNames)) return StageBoxes.ToArray();

			// Names are split on commas and only spaces are trimmed, so tabs stay part of a name.
			string[] names = deviceNames.Split(',').Select(name => name.Trim(' ')).ToArray();

			if (names.Length == 0)
			{
				Console.WriteLine("Unable to determine any device names.");
				return null;
			}

			Console.WriteLine("Using device names: {0}", names.AsString(false, true, " "));

			// Names that match no hosted device are dropped; if none match, nothing is returned.
			// Matching is exact and case-sensitive after spaces are trimmed.
			ContextQueueConditionSet[] matched = names.Select(FindDevice).WhereNotNull().ToArray();

			if (matched.Length == 0)
			{
				Console.WriteLine("No matching devices found.");
				return null;
			}

			return matched;
		}

		private ContextQueueConditionSet FindDevice(string name)
		{
			// If several hosted devices share a name, the first one wins.
			return StageBoxes.FirstOrDefault(device => device.Name == name);
		}
	}
}
