/*
 * Defines the FORCEBLacklight diagnostic command, with a mandatory port number and device type and
 * an optional DSP core redundancy rank. The constructor builds the Cmd, and its help texts list
 * the valid port numbers and the enum names separated by spaces. Execute checks the port number
 * against the regularity range and reads the device type. When no rank is given it defaults to
 * DefaultConfiguration, then writes an informational trace describing the request.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
  internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
  {
    private const string RedundancyRankArgument = "dspCoreRedundancyRank";
    private const string PortNumberArgument = "portNumber";
    private const string DeviceTypeArgument = "deviceType";
    private readonly BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer;
    private CmdBase cmd;

    [ImportingConstructor]
    public ForceBlacklightDeviceCommand(BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer)
    {
      this.deviceDetectionAnnouncer = deviceDetectionAnnouncer;

      // The help strings are built once here, so the port range in the help is the one valid at
      // construction, while Execute checks the range again on every call.
      Cmd =
          new Cmd("FORCEBLacklight", "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                  Execute,
                  new MandatoryArgument(PortNumberArgument,
                                        "Blacklight port number, any of: " + ValidPortNumbers.AsString<int>(
                                            includeBrackets: false, spaceAll: true, strDelim: " ")),
                  new MandatoryArgument(DeviceTypeArgument,
                                        "Any one of: " +
                                        Enum.GetNames(typeof(BlacklightDeviceType)).AsString(includeBrackets: false,
                                                                                             spaceAll: true,
                                                                                             strDelim: " ")),
                  new OptionalArgument(RedundancyRankArgument,
                                       "Dsp Core Redundancy Rank, any of: " + Enum.GetNames(
                                           typeof(RedundancyRank)).AsString(
                                             includeBrackets: false, spaceAll: true, strDelim: " ")));
    }

    /// <summary>
    /// Shared by all instances; messages below Information level are not emitted by this source.
    /// </summary>
    private static readonly SeverityTraceSource traceSource =
        new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);

    public CmdBase Cmd
    {
      get
      {
        return cmd;
      }
      private set
      {
        cmd = value;
      }
    }

    /// <summary>
    /// Range(min, Max - min + 1) includes Max itself; for example, min 1 and Max 5 give 1 to 5.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<int> ValidPortNumbers
    {
      // Computed again on each access from AssignerRegularityHelper, both for the help text and
      // inside Execute.
      get
      {
        int min = AssignerRegularityHelper.Min(AssignerRegularity.BlacklightPort);
        int count = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort) - min + 1;
        return Enumerable.Range(min, count);
      }
    }

    private void Execute(UserArgumentValues arguments)
    {
      int portNumber;

      // Both arguments are mandatory, so a false return is treated as a broken invariant through
      // the assertion rather than as user error.
      if (!arguments.GetInt32ValueForArgument(PortNumberArgument, out portNumber))
      {
        PriroraAssert.Assert(false);
      }

      // An out-of-range number prints a message and returns before the device type is read and
      // before anything is traced.
      if (!ValidPortNumbers.Contains(portNumber))
      {
        Console.WriteLine("Invalid Blacklight port number.");
        return;
      }

      BlacklightDeviceType deviceType;

      if (!arguments.GetEnumValueForArgument(DeviceTypeArgument, out deviceType))
      {
        PriroraAssert.Assert(false);
      }

      RedundancyRank rank;

      // The rank is optional; when it is absent or does not parse, DefaultConfiguration is used.
      if (!arguments.GetEnumValueForArgument(RedundancyRankArgument, out rank))
      {
        rank = RedundancyRank.DefaultConfiguration;
      }

      // For example, port 3 with no rank given yields "BL II 3 to <deviceType> on
      // DefaultConfiguration DSP Core via command line".
      string description = String.Format("BL II {0} to {1} on {2} DSP Core via command line", portNumber, deviceType, rank);

      traceSource.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);
    }
  }
}
