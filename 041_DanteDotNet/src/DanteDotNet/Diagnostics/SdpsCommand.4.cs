/*
 * Defines the Sdps command, which lists session descriptions found by the browser. ShowSdps picks
 * valid or invalidated descriptors, optionally keeps those whose session name contains the given
 * text regardless of case, sorts them by session name and passes an array to PrintSdps. PrintSdps
 * then writes either one shared table for all SDPs through the static Tabulator or, in verbose
 * mode, the session data followed by every media entry for each SDP.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteDotNet.Browsing;
    using SolteRen.Browsing;
    using PRIRORA.DanteDotNet.Diagnostics.Browsing;
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A command to print information about SDPs on the Dante network.
    /// </summary>
    internal class SdpsCommand : Command
    {
        private const string NameArg = "name";
        private const string VerboseArg = "verbose";
        private const string InvalidatedArg = "invalidated";

        /// <summary>
        /// This table is static and shared by every call. Each column is a selector that runs per
        /// SDP when Tabulate is called, and the secondary destination comes from
        /// GetSecondaryConnectionAddress rather than from the session data.
        /// </summary>
        private static readonly Tabulator<Sdp> SdpTable = new Tabulator<Sdp>(
            new ColumnDefinition<Sdp>("session name", v => v.Session.Name),
            new ColumnDefinition<Sdp>("source address", v => v.Session.OriginatorIpAddress),
            new ColumnDefinition<Sdp>("session id", v => v.Session.Id),
            new ColumnDefinition<Sdp>("clock domain", v => v.Session.NetworkClockSubdomain),
            new ColumnDefinition<Sdp>("pri destination", v => v.Session.ConnectionAddress),
            new ColumnDefinition<Sdp>("sec destination", v => v.GetSecondaryConnectionAddress()));

        public override Cmd Cmd
        {
            get
            {
                // Unlike the Devices command, there is no all switch and no ID filter. The three
                // argument names must match the lookups in ShowSdps.
                return new Cmd("Sdps", "Print information about SDPs discovered on the Dante network", ShowSdps,
                    new OptionalArgument(NameArg, "Partial or whole session name to filter by (case insensitive).", Array.Empty<object>()),
                    new SwitchArgument('v', VerboseArg, "Display verbose information about SDPs.", Array.Empty<object>()),
                    new SwitchArgument('i', InvalidatedArg, "Invalidated SDPs, i.e. once valid but since reported missing by the browser.", Array.Empty<object>()));
            }
        }

        private void ShowSdps(UserArgumentValues args)
        {
            IEnumerable<Sdp> sdps;
            // The invalidated switch replaces the source set, so valid and invalid descriptors are
            // never combined.
            if (args.ArgumentIsPresent(InvalidatedArg))
            {
                sdps = Sdp.GetAllInvalidSdpDescriptors();
            }
            else
            {
                sdps = Sdp.GetAllValidSdpDescriptors();
            }

            string name;
            if (args.GetValueForArgument(NameArg, out name))
            {
                // Lowercasing here and again in Matches makes the substring test case-insensitive;
                // for example "MIX" becomes "mix" and matches a session named "Main-Mix".
                var nameFilter = new SessionNameFilter {Text = name.ToLower()};
                Console.WriteLine(@"Filtering by session name ""{0}"".", nameFilter.Text);
                sdps = sdps.Where(nameFilter.Matches);
            }

            bool verbose = args.ArgumentIsPresent(VerboseArg);

            // ToArray runs the lazy filter once and gives PrintSdps a fixed count; the ordering
            // key is the session name with NaturalSortComparer.Ascending.
            PrintSdps(sdps.OrderBy(descriptor => descriptor.Session.Name, NaturalSortComparer.Ascending).ToArray(), printVerbose: verbose);
        }

        private static void PrintSdps(Sdp[] sdps, bool printVerbose)
        {
            int count = sdps.Length;

            // An empty result prints a single message and skips both the count line and the table.
            if (count == 0)
            {
                Console.WriteLine("No SDPs.");
                return;
            }

            Console.WriteLine("Number of SDPs: " + count);

            if (printVerbose)
            {
                // The verbose path works per SDP: PrintSdpDetails writes a header, the session
                // fields, each media entry, then a blank separator line.
                sdps.ForEach(PrintSdpDetails);
            }
            else
            {
                // The non-verbose path prints one table covering all SDPs at once, after the count
                // line.
                Console.WriteLine(SdpTable.Tabulate(sdps, false));
            }
        }

        private static void PrintSdpDetails(Sdp sdp)
        {
            Console.WriteLine("SDP \"{0}\"", sdp.Session.Name);
            PrintSessionData(sdp.Session);
            // An SDP can carry several media entries, and each is printed in order under its own
            // heading.
            sdp.Medias.ForEach(PrintMediaData);
            Console.WriteLine();
        }

        private static void PrintSessionData(Sdp.SessionData session)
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

        private static void PrintMediaData(Sdp.MediaData media)
        {
            Console.WriteLine("Media Data:");
            Console.WriteLine("    Id: {0}", media.Id);
            Console.WriteLine("    Clock Offset: {0}", media.ClockOffset);
            Console.WriteLine("    Title: {0}", media.Title);
            Console.WriteLine("    Connection Address: {0}", media.ConnectionAddress);
            Console.WriteLine("    Port: {0}", media.Port);
        }

        /// <summary>
        /// Serves as the Where method-group target, holding text that ShowSdps has already
        /// lowercased.
        /// </summary>
        private sealed class SessionNameFilter
        {
            public string Text;

            internal bool Matches(Sdp sdp)
            {
                    return sdp.Session.Name.ToLower().Contains(this.Text);
                }
        }
    }
}
