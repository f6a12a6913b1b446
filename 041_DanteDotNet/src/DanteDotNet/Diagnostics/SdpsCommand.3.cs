/*
 * Defines the "Sdps" console command, which lists discovered SDP descriptors. Execute chooses the
 * invalidated or the valid descriptor set and can narrow it by a case-insensitive substring of the
 * session name. It sorts the result by session name with NaturalSortComparer and materializes it
 * as an array. PrintSdps then prints a count, followed by either one detailed block per SDP
 * (verbose) or a single table built from the shared sdpTable column definitions.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.CmdInterp.OutputFormatting.StringRenditions;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.UtilsLib;

using SolteRen.Browsing;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    class SdpsCommand : Command
    {
        const string nameArg = "name";
        const string verboseArg = "verbose";
        const string invalidatedArg = "invalidated";

        public SdpsCommand()
        {
        }

        /// <summary>
        /// One static table definition is shared by every run. Each column reads a session field,
        /// except the secondary destination, which comes from GetSecondaryConnectionAddress on the
        /// SDP itself.
        /// </summary>
        private static readonly Tabulator<Sdp> sdpTable =
            new Tabulator<Sdp>(
                new ColumnDefinition<Sdp>("session name", sdp => sdp.Session.Name),
                new ColumnDefinition<Sdp>("source address", sdp => sdp.Session.OriginatorIpAddress),
                new ColumnDefinition<Sdp>("session id", sdp => sdp.Session.Id),
                new ColumnDefinition<Sdp>("clock domain", sdp => sdp.Session.NetworkClockSubdomain),
                new ColumnDefinition<Sdp>("pri destination", sdp => sdp.Session.ConnectionAddress),
                new ColumnDefinition<Sdp>("sec destination", sdp => sdp.GetSecondaryConnectionAddress())
                );

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "Sdps",
                    "Print information about SDPs discovered on the Dante network",
                    Execute,
                    new OptionalArgument(nameArg, "Partial or whole session name to filter by (case insensitive)."),
                    new SwitchArgument('v', verboseArg, "Display verbose information about SDPs."),
                    new SwitchArgument('i', invalidatedArg, "Invalidated SDPs, i.e. once valid but since reported missing by the browser."));
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            IEnumerable<Sdp> descriptors;
            // The invalidated switch replaces the valid set instead of adding to it, so one run
            // lists only one of the two sets.
            if ( arguments.ArgumentIsPresent(invalidatedArg) )
            {
                descriptors = Sdp.GetAllInvalidSdpDescriptors();
            }
            else
            {
                descriptors = Sdp.GetAllValidSdpDescriptors();
            }

            // Both sides are lowercased, so "mix" matches a session named "Main-MIX". The echoed
            // filter text is shown lowercased.
            if ( arguments.GetValueForArgument(nameArg, out string sessionName) )
            {
                sessionName = sessionName.ToLower();
                Console.WriteLine("Filtering by session name \"{0}\".", sessionName);
                descriptors = descriptors.Where(sdp => sdp.Session.Name.ToLower().Contains(sessionName));
            }

            bool beVerbose = arguments.ArgumentIsPresent(verboseArg);

            // ToArray evaluates the deferred filter once, which lets PrintSdps use Length without
            // enumerating again.
            PrintSdps(
                descriptors.OrderBy(sdp => sdp.Session.Name, NaturalSortComparer.Ascending).ToArray(),
                beVerbose);
        }

        /// <summary>
        /// An empty array prints "No SDPs." and nothing else, so no count and no empty table
        /// appear. Otherwise the count comes first, then either the verbose blocks or the table,
        /// never both.
        /// </summary>
        private static void PrintSdps(Sdp[] sdps, bool beVerbose)
        {
            int sdpCount = sdps.Length;
            if ( sdpCount == 0 )
            {
                Console.WriteLine("No SDPs.");
                return;
            }

            Console.WriteLine("Number of SDPs: " + sdpCount);
            if ( beVerbose )
            {
                sdps.ForEach(sdpDescriptor => PrintSdp(sdpDescriptor));
                return;
            }
            Console.WriteLine(sdpTable.Tabulate(sdps, false));
        }

        /// <summary>
        /// Each SDP's block is a header with the session name, the session fields, and one media
        /// section per entry in Medias. A blank line follows each block to separate consecutive
        /// SDPs.
        /// </summary>
        private static void PrintSdp(Sdp sdp)
        {
            Console.WriteLine("SDP \"{0}\"", sdp.Session.Name);
            PrintSessionData(sdp.Session);
            sdp.Medias.ForEach(media => PrintMediaData(media));
            Console.WriteLine();
        }
        
        /// <summary>
        /// Prints every session field on its own indented line, in a fixed order.
        /// </summary>
        static void PrintSessionData(Sdp.SessionData session)
        {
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
        /// Prints one media entry's fields, indented under a "Media Data:" heading.
        /// </summary>
        static void PrintMediaData(Sdp.MediaData media)
        {
            Console.WriteLine("Media Data:");
            Console.WriteLine("    Id: {0}", media.Id);
            Console.WriteLine("    Clock Offset: {0}", media.ClockOffset);
            Console.WriteLine("    Title: {0}", media.Title);
            Console.WriteLine("    Connection Address: {0}", media.ConnectionAddress);
            Console.WriteLine("    Port: {0}", media.Port);
        }
    }
}
