/*
 * Implements the Sdps diagnostic command, which lists the SDP descriptors the browser has
 * discovered. Execute picks either the valid or the invalidated set from Sdp, depending on the
 * switch. It can narrow that set with a case-insensitive substring match on session name, then
 * sorts by session name with a natural-order comparer and passes an array to Print. Print either
 * writes one table row per SDP through the shared static tabulator or, in verbose mode, dumps
 * every session and media field through the overloads for Sdp, SessionData and MediaData.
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

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal class SdpsCommand : Command
  {
    /// <summary>
    /// Shared by all instances. Every column reads the SDP's session data except the last, which
    /// asks the Sdp itself for a secondary connection address.
    /// </summary>
    private static readonly Tabulator<Sdp> sdpTabulator
      = new Tabulator<Sdp>(
        new ColumnDefinition<Sdp>("session name",
          x => x.Session.Name),
        new ColumnDefinition<Sdp>("source address",
          x => x.Session.OriginatorIpAddress),
        new ColumnDefinition<Sdp>("session id",
          x => x.Session.Id),
        new ColumnDefinition<Sdp>("clock domain",
          x => x.Session.NetworkClockSubdomain),
        new ColumnDefinition<Sdp>("pri destination",
          x => x.Session.ConnectionAddress),
        new ColumnDefinition<Sdp>("sec destination",
          x => x.GetSecondaryConnectionAddress())
      );

    /// <summary>
    /// These names are registered in Cmd and read back in Execute, so both places must use the same
    /// constant or the lookups miss the user's values.
    /// </summary>
    private const string nameArgument = "name";
    private const string verboseArgument = "verbose";
    private const string invalidatedArgument = "invalidated";

    public SdpsCommand() { }
    public override Cmd Cmd
    {
      get
      {
        return new Cmd("Sdps",
                       "Print information about SDPs discovered on the Dante network",
                       Execute,
                       new OptionalArgument(nameArgument,
                                            "Partial or whole session name to filter by (case insensitive)."),
                       new SwitchArgument('v',
                                          verboseArgument,
                                      "Display verbose information about SDPs."),
                       new SwitchArgument('i',
                                          invalidatedArgument,
                                          "Invalidated SDPs, i.e. once valid but since reported missing by the browser.")
        );
      }
    }

    private void Execute(UserArgumentValues args)
    {
      IEnumerable<Sdp> sdps;
      // The -i switch replaces the valid list with the invalidated one rather than adding to it,
      // so the two sets are never shown together.
      if (args.ArgumentIsPresent(invalidatedArgument))
      {
        sdps = Sdp.GetAllInvalidSdpDescriptors();
      }
      else
      {
        sdps = Sdp.GetAllValidSdpDescriptors();
      }

      string name;
      // The filter applies only when a name was supplied. Both sides are lowercased, so "Mix"
      // matches a session named "StudioMIX 2".
      if (args.GetValueForArgument(nameArgument, out name))
      {
        string token = name.ToLower();
        Console.WriteLine("Filtering by session name \"{0}\".", token);
        sdps = sdps.Where(x => x.Session.Name.ToLower().Contains(token));
      }

      bool verbose = args.ArgumentIsPresent(verboseArgument);

      // ToArray materializes the filtered, sorted sequence once, so Print can read its Length and
      // iterate it without re-running the query.
      Print(
        sdps.OrderBy(x => x.Session.Name, NaturalSortComparer.Ascending).ToArray(),
        verbose);
    }

    /// <summary>
    /// An empty result prints only "No SDPs.". Otherwise the count line always comes before either
    /// the verbose dump or the table.
    /// </summary>
    private static void Print(Sdp[] sdps, bool verbose)
    {
      int count = sdps.Length;
      if (count == 0)
      {
        Console.WriteLine("No SDPs.");
        return;
      }

      Console.WriteLine("Number of SDPs: " + count);

      if (verbose)
      {
        sdps.ForEach(Print);
        return;
      }

      // Passes a fixed false to Tabulate, because the verbose case has already returned through
      // the branch above.
      Console.WriteLine(sdpTabulator.Tabulate(sdps, false));
    }

    /// <summary>
    /// Writes a header, the session block, one block per media entry and a trailing blank line that
    /// separates consecutive SDPs in verbose output.
    /// </summary>
    private static void Print(Sdp sdp)
    {
      Console.WriteLine("SDP \"{0}\"", sdp.Session.Name);
      Print(sdp.Session);
      sdp.Medias.ForEach(Print);
      Console.WriteLine();
    }

    /// <summary>
    /// Fields are written indented under a heading in a fixed order. Values go through composite
    /// formatting, so null fields print as empty text.
    /// </summary>
    private static void Print(Sdp.SessionData session)
    {
      Console.WriteLine("Session Data:");
      Console.WriteLine("    Originator User Name: {0}",
        session.OriginatorUserName);
      Console.WriteLine("    Id: {0}", session.Id);
      Console.WriteLine("    Originator IP Address: {0}",
        session.OriginatorIpAddress);
      Console.WriteLine("    Name: {0}", session.Name);
      Console.WriteLine("    Information: {0}", session.Information);
      Console.WriteLine("    Connection Address: {0}",
        session.ConnectionAddress);
      Console.WriteLine("    Network Clock Reference: {0}",
        session.NetworkClockReference);
      Console.WriteLine("    Network Subdomain: {0}",
        session.NetworkClockSubdomain);
      Console.WriteLine("    Stream Num Channels: {0}",
        session.StreamNumChannels);
      Console.WriteLine("    Stream Encoding: {0}", session.StreamEncoding);
      Console.WriteLine("    Stream Sample Rate: {0}",
        session.StreamSampleRate);
      Console.WriteLine("    Stream Port: {0}", session.StreamPort);
      Console.WriteLine("    Stream Payload Type: {0}",
        session.StreamPayloadType);
    }

    private static void Print(Sdp.MediaData media)
    {
      Console.WriteLine("Media Data:");
      Console.WriteLine("    Id: {0}", media.Id);
      Console.WriteLine("    Clock Offset: {0}", media.ClockOffset);
      Console.WriteLine("    Title: {0}", media.Title);
      Console.WriteLine("    Connection Address: {0}",
        media.ConnectionAddress);
      Console.WriteLine("    Port: {0}", media.Port);
    }
  }
}
