/*
 * Defines a command-line diagnostic that reads a port number, a device type and an optional
 * redundancy rank, checks the port against the Blacklight1 assignment range, and traces a
 * description of the forcing request. The command object is built once in the constructor with
 * ForceDevice bound as its handler. It is exposed through Cmd so the registrar can add it to the
 * command level.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Blacklight.GenericControl
{
	/// <summary>
	/// Diagnostics command for faking the presence or absence of a blacklight device
	/// </summary>
	internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
	{
		#region definition
		public ForceBlacklightDeviceCommand()
		{
			announcer = BlacklightDeviceDetectionAnnouncer.Instance;
			// The help texts are built here from the port range and from every name of the two
			// enums, so they list the accepted values as those definitions stand.
			Cmd = new Cmd(
					"FORCEBLacklight",
					"Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
					new CmdArgsDelegate(ForceDevice),
					new MandatoryArgument(PortNumberArgument, "Blacklight port number, any of: " + ValidPortNumbers.AsString(false, true, " ")),
					new MandatoryArgument(DeviceTypeArgument, "Any one of: " + Enum.GetNames(typeof(BlacklightDeviceType)).AsString(false, true, " ")),
					new OptionalArgument(RedundancyRankArgument, "Dsp Core Redundancy Rank, any of: " + Enum.GetNames(typeof(RedundancyRank)).AsString(false, true, " "))
					);
		}
		#endregion

		#region data
		private const string RedundancyRankArgument = "dspCoreRedundancyRank";
		private const string PortNumberArgument = "portNumber";
		private const string DeviceTypeArgument = "deviceType";
		private readonly BlacklightDeviceDetectionAnnouncer announcer;
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);
		private static readonly PhysicalAddress emptyPhysicalAddress = new PhysicalAddress(new byte[6]);
		#endregion

		#region ICmd implementation
		public CmdBase Cmd { get; private set; }
		#endregion

		#region implementation
		/// <summary>
		/// This is recomputed on each access from the Blacklight1 minimum and maximum, and both the
		/// help text and the port check use it, so the two agree.
		/// </summary>
		private static IEnumerable<int> ValidPortNumbers
		{
			get 
			{
				int min = AssignerRegularityHelper.Min(AssignerRegularity.Blacklight1);
				// Range takes a count, so one is added to yield min through max; for example, min 1
				// and max 9 give ports 1 to 9.
				int count = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight1) - min + 1;
				return Enumerable.Range(min, count);
			}
		}

		private void ForceDevice(UserArgumentValues args)
		{
			int portNumber;
			// The port is a mandatory argument, so a failed read is handled as an assertion rather
			// than as a user error.
			if (!args.GetInt32ValueForArgument(PortNumberArgument, out portNumber))
				PriroraAssert.Assert(false);
			// An out-of-range port prints a console message and returns before the other arguments
			// are read or anything is traced.
			if (!ValidPortNumbers.Contains(portNumber)) 
			{
				Console.WriteLine("Invalid Blacklight port number.");
				return;
			}

			BlacklightDeviceType deviceType;
			if (!args.GetEnumValueForArgument(DeviceTypeArgument, out deviceType))
				PriroraAssert.Assert(false);

			RedundancyRank rank;
			// The rank is optional, so when no value is obtained it falls back to None.
			if (!args.GetEnumValueForArgument(RedundancyRankArgument, out rank))
				rank = RedundancyRank.None;

			// For example, port 3 with rank None gives "BL II 3 to <device type> on None DSP Core
			// via command line".
			string description = string.Format("BL II {0} to {1} on {2} DSP Core via command line", portNumber, deviceType, rank);
			traceSource.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);

			try
			{
			}
			catch (Exception ex)
			{
				// The failure is traced as a warning with only the exception message, and it is
				// not rethrown.
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to force {0}: {1}.", description, ex.Message);
				return;
			}
		}
		#endregion
	}
}
