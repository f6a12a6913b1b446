/*
 * Defines a console command that reads a port number, a device type and an optional redundancy
 * rank, checks them, and traces what it is forcing. It also defines a bootstrap component that
 * adds every imported diagnostic's command to one command level. ForceDevice reads arguments in
 * order: the port first, rejected if outside the range derived from AssignerRegularity.Fourth,
 * then the device type, then the rank. Registration happens entirely in the registrar's
 * constructor, so the commands exist as soon as the container builds it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using Options;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.UtilsLib.Sockets.Extensions;

namespace Blacklight.GenericControl
{
	/// <summary>
	/// The registrar reaches this class through IBlacklightDiagnostic and reads only its Cmd
	/// property.
	/// </summary>
	internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
	{
		/// <summary>
		/// These names are used both when declaring the arguments and when looking them up in
		/// ForceDevice, so both sides must stay in step.
		/// </summary>
		private const string DspCoreRedundancyRankArgument = "dspCoreRedundancyRank";
		private const string PortNumberArgument = "portNumber";
		private const string DeviceTypeArgument = "deviceType";
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);
		private static readonly PhysicalAddress EmptyPhysicalAddress = new PhysicalAddress(new byte[6]);

		private readonly BlacklightDeviceDetectionAnnouncer announcer;
		private CmdBase cmd;

		public ForceBlacklightDeviceCommand()
		{
			this.announcer = BlacklightDeviceDetectionAnnouncer.Instance;
			// The help texts list the valid ports and enum names, computed when the command is
			// built.
			this.Cmd = new Cmd
			(
				"FORCEBLacklight",
				"Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
				this.ForceDevice,
				new MandatoryArgument(ForceBlacklightDeviceCommand.PortNumberArgument, "Blacklight port number, any of: " + ForceBlacklightDeviceCommand.PortNumbers.AsString(false), new object[0]),
				new MandatoryArgument(ForceBlacklightDeviceCommand.DeviceTypeArgument, "Any one of: " + Enum.GetNames(typeof(BlacklightDeviceType)).AsString(false), new object[0]),
				new OptionalArgument(ForceBlacklightDeviceCommand.DspCoreRedundancyRankArgument, "Dsp Core Redundancy Rank, any of: " + Enum.GetNames(typeof(RedundancyRank)).AsString(false), new object[0])
			);
		}

		public CmdBase Cmd
		{
			get
			{
				return this.cmd;
			}

			private set
			{
				this.cmd = value;
			}
		}

		/// <summary>
		/// Recomputed on each access, so the help text and the validation in ForceDevice always use
		/// the same range.
		/// </summary>
		private static IEnumerable<int> PortNumbers
		{
			get
			{
				var min = AssignerRegularity.Fourth.Min();
				var max = AssignerRegularity.Fourth.Max() - min + 1;

				// Range takes a count, so one is added to include the upper value: with a minimum of 1 and a
				// maximum of 8 the count is 8 and the ports are 1 to 8.
				return Enumerable.Range(min, max);
			}
		}

		private void ForceDevice(UserArgumentValues arguments)
		{
			int portNumber;
			// The port is declared mandatory, so a failed lookup is asserted rather than reported
			// to the user.
			if(!arguments.GetInt32ValueForArgument(ForceBlacklightDeviceCommand.PortNumberArgument, out portNumber))
			{
				PriroraAssert.Assert(false);
			}

			// An out-of-range port prints a message and returns before the device type or rank is
			// read.
			if(!ForceBlacklightDeviceCommand.PortNumbers.Contains(portNumber))
			{
				Console.WriteLine("Invalid Blacklight port number.");
				return;
			}

			BlacklightDeviceType deviceType;
			if(!arguments.GetEnumValueForArgument<BlacklightDeviceType>(ForceBlacklightDeviceCommand.DeviceTypeArgument, out deviceType))
			{
				PriroraAssert.Assert(false);
			}

			RedundancyRank dspCoreRank;
			// When the rank lookup fails, for example because the optional argument was omitted,
			// Main is used.
			if(!arguments.GetEnumValueForArgument<RedundancyRank>(ForceBlacklightDeviceCommand.DspCoreRedundancyRankArgument, out dspCoreRank))
			{
				dspCoreRank = RedundancyRank.Main;
			}

			// The same description feeds both the information trace and the failure warning.
			var description = $"BL II {portNumber} to {deviceType} on {dspCoreRank} DSP Core via command line";
			ForceBlacklightDeviceCommand.Trace.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);

			try
			{
			}
			catch(Exception e)
			{
				// Only the exception message is logged, and the exception is not rethrown.
				ForceBlacklightDeviceCommand.Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to force {0}: {1}.", description, e.Message);
			}
		}
	}

	[Export(typeof(IServerBootstrapComponent))]
	internal class DiagnosticCommandRegistrar : ServerBootstrapComponent
	{
		/// <summary>
		/// Each diagnostic's command goes into the one command level that cmdLevelSource supplies.
		/// </summary>
		[ImportingConstructor]
		private DiagnosticCommandRegistrar([Import] IProvidesBlacklightCmdLevel cmdLevelSource, [ImportMany] IEnumerable<IBlacklightDiagnostic> diagnostics)
		{
			var cl = cmdLevelSource.CmdLevel;
			foreach(var diagnostic in diagnostics)
			{
				cl.AddCmd(diagnostic.Cmd);
			}
		}
	}
}
