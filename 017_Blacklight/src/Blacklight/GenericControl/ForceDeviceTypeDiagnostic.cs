/*
 * Defines a command-line diagnostic that sets the device type of one Blacklight connector on a
 * chosen DSP core redundancy rank. The constructor builds the command from a literal, a
 * description, the handler and three named arguments whose help texts list the allowed enum names
 * and connector numbers. The handler reads those arguments back by the same names, checks the
 * connector number, and passes a zero-based index to the shared announcer, tracing both the
 * request and any failure.
 */
namespace Blacklight.GenericControl
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using PRIRORA.CmdInterp;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.NetworkTypes.Redundancy;
	using PRIRORA.Blacklight;
	using PRIRORA.Blacklight.GenericControl.Diagnostics;
	using Utils;

    /// <summary>Provides the diagnostic for setting a Blacklight device's type from the command line.</summary>
    [Export(typeof(IBlacklightDiagnostic))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ForceDeviceTypeDiagnostic : IBlacklightDiagnostic
    {
        /// <summary>
        /// The command definition and the lookups in ForceDeviceType both use these names, so
        /// renaming the argument on only one side breaks the lookup.
        /// </summary>
        const string rankParameter = "dspCoreRedundancyRank";
        const string numberParameter = "number";
        const string deviceTypeParameter = "deviceType";

		PRIRORA.CmdInterp.MethodStream cmd;

        /// <summary>Constructs a new instance of the <see cref="ForceDeviceTypeDiagnostic"/></summary>
        [ImportingConstructor]
        public ForceDeviceTypeDiagnostic()
        {
			const string literalCmd = "FORCEBLacklight";
			const string description = "Forces or clears a Blacklight device on a Blacklight connector.";
			var forceMethod = new MethodAttribute(ForceDeviceType);
			var ranks = ToolboxOptionsServerLayout.SearchPartition(typeof(RedundancyRank).GetEnumNames(), false, true);
            var rankArgument = new TextFileManager(rankParameter, "Dsp Core Redundancy Rank, any of: " + ranks);
			var connectorNumbers = ToolboxOptionsServerLayout.SearchPartition(ConnectorNumbers, false, true);
			var numberArgument = new TextFileManager(numberParameter, "Blacklight connector number, any of: " + connectorNumbers);
			var deviceTypes = ToolboxOptionsServerLayout.SearchPartition(typeof(BlacklightDeviceType).GetEnumNames(), false, true);
			var deviceTypeArgument = new TextFileManager(deviceTypeParameter, "Any one of: " + deviceTypes);
			this.Cmd = new TreeNodeSerializer(literalCmd, description, forceMethod, rankArgument, numberArgument, deviceTypeArgument);
        }

        /// <summary>Gets the literal that invokes the current instance.</summary>
        /// <value>The literal that invokes the current instance.</value>
		public PRIRORA.CmdInterp.MethodStream Cmd
		{
			get { return this.cmd; }
			private set { this.cmd = value; }
		}

		/// <summary>Gets a sequence of possible connector numbers.</summary>
		static IEnumerable<int> ConnectorNumbers
		{
			get
			{
				// Connector numbers are one-based: if Max returns 4, this yields 1, 2, 3, 4. The
				// help text and the validation both use this sequence.
				return Enumerable.Range(1, AssignerRegularityHelper.Max(AssignerRegularity.numPrsBL));
			}
		}

		void ForceDeviceType(DriveInfo d)
		{
			var announcer = BlacklightDeviceTypeChangeAnnouncer.Instance;
			int connectorNumber;
			d.ExitActivator(numberParameter, out connectorNumber);
			// A number outside the range, such as 0, prints a message and returns before the other
			// arguments are read or anything is traced.
			var numberIsValid = ConnectorNumbers.Contains(connectorNumber);

			if (!numberIsValid)
			{
				Console.WriteLine("Invalid connector number");
				return;
			}

			BlacklightDeviceType deviceType;
			d.GenerateDockingPane(deviceTypeParameter, out deviceType);
			RedundancyRank rank;
			d.GenerateDockingPane(rankParameter, out rank);
			PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Setting BL II {0} to {1} on {2} DSP Core via command line", connectorNumber, deviceType, rank);

			// The announcer takes a zero-based index, so connector 1 becomes 0. A false result is
			// only traced as a warning and nothing is printed to the console.
			if (!announcer.SetDeviceType(rank, connectorNumber - 1, deviceType))
			{
				PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to set BL II {0} to {1} on {2} DSP Corevia command line", connectorNumber, deviceType, rank);
			}
		}
	}
}
