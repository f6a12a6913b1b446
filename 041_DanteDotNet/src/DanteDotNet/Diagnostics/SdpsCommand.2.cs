/*
 * Implements the Sdps command. It takes the valid or invalidated SDP descriptors, optionally
 * filters them by session name, and sorts them by session name. It then prints either one table
 * row per SDP or a full dump of each SDP's session data and media entries. ListSdps does the
 * selection and PrintSdps chooses the output form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.UtilsLib;
using Sdp = SolteRen.Browsing.Sdp;

namespace PRIRORA.DanteDotNet.Diagnostics {
  internal class SdpsCommand : Command {
    public SdpsCommand() {}

    //columns
    private static readonly Tabulator<Sdp> sdpRowFormatter =
      new Tabulator<Sdp>(
        new []{ new ColumnDefinition<Sdp>("session name", o => o.Session.Name),
          new ColumnDefinition<Sdp>("source address", o => o.Session.OriginatorIpAddress),
          new ColumnDefinition<Sdp>("session id", o => o.Session.Id),
          new ColumnDefinition<Sdp>("clock domain", o => o.Session.NetworkClockSubdomain),
          new ColumnDefinition<Sdp>("pri destination", o => o.Session.ConnectionAddress),
          new ColumnDefinition<Sdp>("sec destination", o => o.GetSecondaryConnectionAddress())});

    /// <summary>
    /// The argument name constants below must match the names declared here, because ListSdps looks
    /// values up by these strings.
    /// </summary>
    public override Cmd Cmd => new Cmd("Sdps", "Print information about SDPs discovered on the Dante network",
      ListSdps,
      new OptionalArgument(nameArg, "Partial or whole session name to filter by (case insensitive)."),
      new SwitchArgument('v', verboseArg, "Display verbose information about SDPs."),
      new SwitchArgument('i', invalidatedArg,
        "Invalidated SDPs, i.e. once valid but since reported missing by the browser."));

    const string nameArg = "name";
    const string verboseArg = "verbose";
    const string invalidatedArg = "invalidated";

    /// <summary>
    /// Picks the source set, applies the name filter, then sorts and materialises the result as an
    /// array before printing.
    /// </summary>
    private void ListSdps(UserArgumentValues args) {
      IEnumerable<Sdp> sdpSet;
      if (args.ArgumentIsPresent(invalidatedArg))
        sdpSet = Sdp.GetAllInvalidSdpDescriptors();
      else
        sdpSet = Sdp.GetAllValidSdpDescriptors();

      if (args.GetValueForArgument(nameArg, out string name)) {
        string nameFilter = name.ToLower();
        Console.WriteLine("Filtering by session name \"{0}\".", nameFilter);
        // Case-insensitive substring match; for example, "mix" matches a session named "FOH-Mix".
        sdpSet = sdpSet.Where(s => s.Session.Name.ToLower().Contains(nameFilter));
      }

      var formatted = args.ArgumentIsPresent(verboseArg);
      // The -v switch selects the per-SDP dump instead of the table.
      PrintSdps(sdpSet.OrderBy(s => s.Session.Name, NaturalSortComparer.Ascending).ToArray(), formatted);
    }

    /// <summary>
    /// An empty array prints only "No SDPs." and returns before any count or table is printed.
    /// </summary>
    private static void PrintSdps(Sdp[] sdps, bool verbose) {
      int num = sdps.Length;
      if (num == 0) {
        Console.WriteLine("No SDPs.");
        return;
      }

      Console.WriteLine("Number of SDPs: " + num);

      if (verbose)
        sdps.ForEach(PrintSdp);
      else
        Console.WriteLine(sdpRowFormatter.Tabulate(sdps, false));
    }

    /// <summary>
    /// Prints the header, the session block and then every media entry, ending with a blank line
    /// that separates consecutive SDPs.
    /// </summary>
    private static void PrintSdp(Sdp node) {
      Console.WriteLine("SDP \"{0}\"", node.Session.Name);
      PrintSession(node.Session);
      node.Medias.ForEach(PrintMedia);
      Console.WriteLine();
    }
    
    /// <summary>
    /// Prints each session field on its own indented line.
    /// </summary>
    private static void PrintSession(Sdp.SessionData session) {
      Console.WriteLine("Session Data:");
      Console.WriteLine("    Originator User Name: {0}", session.OriginatorUserName);
      Console.WriteLine("    Id: {0}", session.Id);
      Console.WriteLine("    Originator IP Address: {0}", session.OriginatorIpAddress);
      Console.WriteLine("    Name: {0}", session.Name);
      Console.WriteLine("    Information: {0}", session.Information);
      Console.WriteLine("    Connection Address: {0}", session.ConnectionAddress);
      Console.WriteLine("    Network Clock Reference: {0}", session.NetworkClockReference);
      Console.WriteLine("    Network Subdomain: {0}", session.NetworkClockSubdomain);
      Console.WriteLine("    Stream Num Channels: {0}", session.StreamNumChannels);
      Console.WriteLine("    Stream Encoding: {0}", session.StreamEncoding);
      Console.WriteLine("    Stream Sample Rate: {0}", session.StreamSampleRate);
      Console.WriteLine("    Stream Port: {0}", session.StreamPort);
      Console.WriteLine("    Stream Payload Type: {0}", session.StreamPayloadType);
    }

    /// <summary>
    /// Called once for each entry in an SDP's Medias list.
    /// </summary>
    private static void PrintMedia(Sdp.MediaData media) {
      Console.WriteLine("Media Data:");
      Console.WriteLine("    Id: {0}", media.Id);
      Console.WriteLine("    Clock Offset: {0}", media.ClockOffset);
      Console.WriteLine("    Title: {0}", media.Title);
      Console.WriteLine("    Connection Address: {0}", media.ConnectionAddress);
      Console.WriteLine("    Port: {0}", media.Port);
    }
  }
}
