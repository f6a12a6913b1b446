using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight.GenericControl
{
	/// <summary>
	/// Diagnostic console command that fakes the presence or absence of a Blacklight device.
	/// </summary>
	internal sealed class ForceDeviceCommand : IBlacklightDiagnostic
	{
		/// <summary>
		/// Trace source to use for diagnostic logging.
		/// </summary>
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);


		private const string portNumber = "portNumber";
		private const string deviceType = "deviceType";
		private const string dspCoreRedundancyRank = "dspCoreRedundancyRank";

		private readonly BlacklightDeviceDetectionAnnouncer announcer;


		public ForceDeviceCommand()
		{
			announcer = BlacklightDeviceDetectionAnnouncer.Instance;

			// The help text is built from the same port range and enum names that are used for
			// parsing and validation, so the listed choices match what is accepted.
			Cmd = new Cmd("FORCEBLacklight",
				"Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
				ForceDevice,
				new MandatoryArgument(portNumber, "Blacklight port number, any of: " + 
					ValidPortNumbers.AsString(false, true, " ")),
				new MandatoryArgument(deviceType, "Any one of: " + 
					Enum.GetNames(typeof(BlacklightDeviceType)).AsString(false, true, " ")),
				new OptionalArgument(dspCoreRedundancyRank, "Dsp Core Redundancy Rank, any of: " +
					Enum.GetNames(typeof(RedundancyRank)).AsString(false,true," ")));
		}

		#region IBlacklightDiagnostic Members

		public CmdBase Cmd { get; private set; }

		#endregion

		/// <summary>
		/// This is recomputed on every access, both for help text and for validation.
		/// </summary>
		private static IEnumerable<int> ValidPortNumbers
		{
			get
			{
				int start = AssignerRegularityHelper.Min(AssignerRegularity.BlacklightSerialPort);
				int limit = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightSerialPort) - start + 1;

				// Range takes a count, not an end value, so one is added to yield start through
				// Max. For example, Min 1 and Max 9 give 1 to 9.
				return Enumerable.Range(start, limit);
			}
		}

		private void ForceDevice(UserArgumentValues argumentValues)
		{
			int portNumberValue;
			
			if ( ! argumentValues.GetInt32ValueForArgument(portNumber, out portNumberValue))
			{
				// Arguments are verified by the console before we get here.
				PriroraAssert.Assert(false);
			}

			// The console only checks that the port is an integer. The range is checked here, and
			// an out-of-range port stops before anything is logged.
			if (! ValidPortNumbers.Contains(portNumberValue) )
			{
				Console.WriteLine("Invalid Blacklight port number.");
				return;
			}

			BlacklightDeviceType deviceTypeValue;

			if ( !(argumentValues.GetEnumValueForArgument(deviceType, out deviceTypeValue)) )
			{
				// Arguments are verified by the console before we get here.
				PriroraAssert.Assert(false);
			}

			RedundancyRank isolationClassValue;

			if ( !( argumentValues.GetEnumValueForArgument(dspCoreRedundancyRank, out isolationClassValue ))  )
			{
				// The redundancy rank is optional, so OddManOut is used whenever it is omitted or
				// cannot be read.
				isolationClassValue = RedundancyRank.OddManOut;
			}

			// This message is shared by the information trace and the failure warning, so both
			// describe the same request.
			string deviceMessage =
				String.Format("BL II {0} to {1} on {2} DSP Core via command line",
						portNumberValue,
						deviceTypeValue,
						isolationClassValue);

			trace.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", deviceMessage );

			try
			{
			}
			catch(Exception e)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Failed to force {0}: {1}.",
					deviceMessage, e.Message);
			}
		}
	}


	/// <summary>
	/// Composition component that adds the Blacklight diagnostic commands to the diagnostics menu.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	class DiagnosticCommandRegistrar : ServerBootstrapComponent
	{
		/// <summary>
		/// MEF calls this constructor. ImportMany collects every exported IBlacklightDiagnostic,
		/// and if there are none, nothing is added to the menu.
		/// </summary>
		[ImportingConstructor]
		DiagnosticCommandRegistrar(
			[Import] IProvidesBlacklightCmdLevel cmdLevel,
			[ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics)
		{
			var cmdLevelToAddTo = cmdLevel.CmdLevel;

			// Add all of our commands to the diagnostics menu.
			foreach (var diagnostic in diagnostics)
				cmdLevelToAddTo.AddCmd(diagnostic.Cmd);
		}
	}
}
