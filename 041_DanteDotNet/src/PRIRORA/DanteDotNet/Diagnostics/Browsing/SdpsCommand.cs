/*
 * Implements the Sdps command, which prints SDP descriptors found by browsing. ListSdpDescriptors
 * picks the valid or the invalid set, optionally narrows it to session names containing a
 * substring, sorts by session name and passes the array to PrintSdps. PrintSdps prints a count and
 * then one of two outputs. It prints either a single table built by the shared sdpTabulator or, in
 * verbose mode, a full block per SDP through PrintSdp, PrintSessionData and PrintMediaData.
 */
using SolteRen.Browsing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
    internal class SdpsCommand : PRIRORA.DanteDotNet.Diagnostics.Browsing.Command
    {
        private const string ValueArg = "name";
        private const string VerboseSwitch = "verbose";
        private const string InvalidatedSwitch = "invalidated";

        public SdpsCommand()
        {
        }

        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                // Unlike Devices, this command has no ID filter and no switch that widens the set.
                // Its only filter is the optional session-name argument.
                return new PRIRORA.CmdInterp.Cmd("Sdps", "Print information about SDPs discovered on the Dante network", 
                    ListSdpDescriptors,
                    new PRIRORA.CmdInterp.OptionalArgument(ValueArg, "Partial or whole session name to filter by (case insensitive)."),
                    new PRIRORA.CmdInterp.SwitchArgument('v', VerboseSwitch, "Display verbose information about SDPs."),
                    new PRIRORA.CmdInterp.SwitchArgument('i', InvalidatedSwitch, "Invalidated SDPs, i.e. once valid but since reported missing by the browser."));
            }
        }

        private void ListSdpDescriptors(PRIRORA.CmdInterp.UserArgumentValues args)
        {
            IEnumerable<Sdp> sdps;

            if (args.ArgumentIsPresent(InvalidatedSwitch))
            {
                // No message is printed for the -i switch here. The switch only changes which set
                // is listed.
                sdps = Sdp.GetAllInvalidSdpDescriptors();
            }
            else
            {
                sdps = Sdp.GetAllValidSdpDescriptors();
            }

            if (args.GetValueForArgument(ValueArg, out string sessionNameSubStr))
            {
                // Both sides are lower-cased, so a filter of "Main" becomes "main" and matches a
                // session named "MAIN-MIX".
                sessionNameSubStr = sessionNameSubStr.ToLower();
                Console.WriteLine("Filtering by session name \"{0}\".", sessionNameSubStr);
                sdps = sdps.Where(p => p.Session.Name.ToLower().Contains(sessionNameSubStr));
            }

            bool verbose = args.ArgumentIsPresent(VerboseSwitch);

            // ToArray runs the deferred filter once and gives PrintSdps a fixed count to report.
            PrintSdps(sdps.OrderBy(p => p.Session.Name, NaturalSortComparer.Ascending).ToArray(), verbose);
        }

        /// <summary>
        /// This tabulator is static, so every instance shares it. Each column pairs a heading with
        /// a lambda that reads one value from an SDP. Most values come from the session data, while
        /// the secondary destination comes from GetSecondaryConnectionAddress.
        /// </summary>
        private static readonly Tabulator<Sdp> sdpTabulator 
            = new Tabulator<Sdp>(new ColumnDefinition<Sdp>("session name", p => p.Session.Name),
            new ColumnDefinition<Sdp>("source address", p => p.Session.OriginatorIpAddress),
            new ColumnDefinition<Sdp>("session id", p => p.Session.Id),
            new ColumnDefinition<Sdp>("clock domain", p => p.Session.NetworkClockSubdomain),
            new ColumnDefinition<Sdp>("pri destination", p => p.Session.ConnectionAddress),
            new ColumnDefinition<Sdp>("sec destination", p => p.GetSecondaryConnectionAddress()));

        private static void PrintSdps(Sdp[] sdps, bool verbose)
        {
            int count = sdps.Length;

            // An empty result prints a single line and returns, so zero SDPs produce neither the
            // table nor the verbose blocks.
            if (count == 0)
            {
                Console.WriteLine("No SDPs.");
                return;
            }

            Console.WriteLine("Number of SDPs: " + count);

            if (verbose)
                sdps.ForEach(PrintSdp);
            else
                Console.WriteLine(sdpTabulator.Tabulate(sdps, false));
        }

        /// <summary>
        /// Prints the session block, then one media block per entry in Medias, then a blank line
        /// that separates consecutive SDPs in verbose output.
        /// </summary>
        private static void PrintSdp(Sdp sdp)
        {
            Console.WriteLine("SDP \"{0}\"", sdp.Session.Name);
            PrintSessionData(sdp.Session);
            sdp.Medias.ForEach(PrintMediaData);
            Console.WriteLine();
        }

        /// <summary>
        /// Each session field goes on its own line, indented four spaces under the heading.
        /// </summary>
        private static void PrintSessionData(Sdp.SessionData data)
        {
            Console.WriteLine("Session Data:");
            Console.WriteLine("    Originator User Name: {0}", data.OriginatorUserName);
            Console.WriteLine("    Id: {0}", data.Id);
            Console.WriteLine("    Originator IP Address: {0}", data.OriginatorIpAddress);
            Console.WriteLine("    Name: {0}", data.Name);
            Console.WriteLine("    Information: {0}", data.Information);
            Console.WriteLine("    Connection Address: {0}", data.ConnectionAddress);
            Console.WriteLine("    Network Clock Reference: {0}", data.NetworkClockReference);
            Console.WriteLine("    Network Subdomain: {0}", data.NetworkClockSubdomain);
            Console.WriteLine("    Stream Num Channels: {0}", data.StreamNumChannels);
            Console.WriteLine("    Stream Encoding: {0}", data.StreamEncoding);
            Console.WriteLine("    Stream Sample Rate: {0}", data.StreamSampleRate);
            Console.WriteLine("    Stream Port: {0}", data.StreamPort);
            Console.WriteLine("    Stream Payload Type: {0}", data.StreamPayloadType);
        }

        /// <summary>
        /// Uses the same layout as PrintSessionData, with one indented line per media field.
        /// </summary>
        private static void PrintMediaData(Sdp.MediaData data)
        {
            Console.WriteLine("Media Data:");
            Console.WriteLine("    Id: {0}", data.Id);
            Console.WriteLine("    Clock Offset: {0}", data.ClockOffset);
            Console.WriteLine("    Title: {0}", data.Title);
            Console.WriteLine("    Connection Address: {0}", data.ConnectionAddress);
            Console.WriteLine("    Port: {0}", data.Port);
        }
    }
}
