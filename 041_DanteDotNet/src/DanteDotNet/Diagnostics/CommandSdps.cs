/*
 * Implements the Sdps diagnostic command, which lists SDP descriptors known to the browser.
 * Execute takes the valid or the invalidated set, optionally filters it by session name, orders it
 * by session name and hands the array to PrintSdps. PrintSdps prints a count and then one of two
 * outputs. By default it prints a single table built by the shared static Tabulator. In verbose
 * mode it dumps each SDP in full through PrintSdp, PrintSessionData and PrintMediaData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class CommandSdps : Browsing.Command
    {
		const string NameArg = "name";
		const string VerboseArg = "verbose";
		const string InvalidatedArg = "invalidated";

        /// <summary>
        /// Built once and shared by all instances. Each column pulls one value from an Sdp, and the
        /// order here fixes the table's column order. Only the secondary destination comes from a
        /// method call rather than from a Session property.
        /// </summary>
        private static readonly Tabulator<Sdp> SdpTabulator =
		    new Tabulator<Sdp>(
		        new ColumnDefinition<Sdp>( 
		            "session name", 
                    x => x.Session.Name ),
			    new ColumnDefinition<Sdp>( 
			        "source address", 
                    x => x.Session.OriginatorIpAddress ),
			    new ColumnDefinition<Sdp>( 
			        "session id", 
                    x => x.Session.Id ),
			    new ColumnDefinition<Sdp>( 
			        "clock domain", 
                    x => x.Session.NetworkClockSubdomain ),
			    new ColumnDefinition<Sdp>( 
			        "pri destination", 
                    x => x.Session.ConnectionAddress ),
			    new ColumnDefinition<Sdp>( 
			        "sec destination", 
                    x => x.GetSecondaryConnectionAddress( ) )
                );

	    public override Cmd Cmd
        {
			get
            {
                return new Cmd(   
                    "Sdps",
                    "Print information about SDPs discovered on the Dante network",
                    Execute,
                    new OptionalArgument(
                        NameArg, 
                        "Partial or whole session name to filter by (case insensitive)."
                        ),
                    new SwitchArgument(
                        'v', 
                        VerboseArg,
                        "Display verbose information about SDPs."
                        ),
                    new SwitchArgument(
                        'i', 
                        InvalidatedArg,
                        "Invalidated SDPs, i.e. once valid but since reported missing by the browser."
                        )
                    );
            }
        }

		private void Execute(UserArgumentValues args)
		{
			// The invalidated switch swaps the source set rather than filtering it, so valid and
			// invalidated SDPs are never listed together.
			IEnumerable<Sdp> sdps = args.ArgumentIsPresent( InvalidatedArg )
			         ? Sdp.GetAllInvalidSdpDescriptors()
			         : Sdp.GetAllValidSdpDescriptors();

		    if ( args.GetValueForArgument( NameArg, out string sessionName ) )
            {
                var nameFilter = sessionName.ToLower( );
                Console.WriteLine( 
                    "Filtering by session name \"{0}\".", nameFilter 
                    );
                // Substring match on lowercased names, so "MIX" becomes "mix" and matches a
                // session named "Main-MIX-1".
                sdps = sdps.Where( sdp => sdp.Session.Name.ToLower( ).Contains( nameFilter ) );
            }

		    var verbose = args.ArgumentIsPresent( VerboseArg );

		    // Sorting and ToArray run the deferred name filter once and give PrintSdps an array
		    // whose Length serves as the count.
		    PrintSdps( sdps.OrderBy( x => x.Session.Name, NaturalSortComparer.Ascending ).ToArray(), verbose );
		}

		private static void PrintSdps(Sdp[] sdps, bool verbose)
		{
            var count = sdps.Length;
			// An empty result prints only "No SDPs.", with neither a count line nor an empty
			// table.
			if (count == 0)
			{
				Console.WriteLine( "No SDPs." );
			}
			else
			{
                Console.WriteLine( "Number of SDPs: " + count );

		        if ( verbose )
		        {
		            // Verbose output skips the table entirely and prints every field of each SDP.
		            sdps.ForEach( PrintSdp );
		        }
		        else
		        {
		            Console.WriteLine( SdpTabulator.Tabulate( sdps, false ) );
		        }
			}
		}

		/// <summary>
		/// Prints the session block, then one block per media entry, then a blank line that
		/// separates consecutive SDPs in verbose output.
		/// </summary>
		private static void PrintSdp(Sdp sdp)
		{
            Console.WriteLine( "SDP \"{0}\"", sdp.Session.Name );
            PrintSessionData ( sdp.Session );
			sdp.Medias.ForEach( PrintMediaData );
            Console.WriteLine();
		}

		/// <summary>
		/// Prints each session field on its own indented line, including fields that the table does
		/// not show.
		/// </summary>
		private static void PrintSessionData(Sdp.SessionData session)
		{
            Console.WriteLine( "Session Data:" );
            Console.WriteLine( "    Originator User Name: {0}", session.OriginatorUserName );
            Console.WriteLine( "    Id: {0}", session.Id );
            Console.WriteLine( "    Originator IP Address: {0}", session.OriginatorIpAddress );
            Console.WriteLine( "    Name: {0}", session.Name );
            Console.WriteLine( "    Information: {0}", session.Information );
            Console.WriteLine( "    Connection Address: {0}", session.ConnectionAddress );
            Console.WriteLine( "    Network Clock Reference: {0}", session.NetworkClockReference );
            Console.WriteLine( "    Network Subdomain: {0}", session.NetworkClockSubdomain );
            Console.WriteLine( "    Stream Num Channels: {0}", session.StreamNumChannels );
            Console.WriteLine( "    Stream Encoding: {0}", session.StreamEncoding );
            Console.WriteLine( "    Stream Sample Rate: {0}", session.StreamSampleRate );
			Console.WriteLine( "    Stream Port: {0}", session.StreamPort );
			Console.WriteLine( "    Stream Payload Type: {0}", session.StreamPayloadType );
		}

		/// <summary>
		/// Called once per entry in sdp.Medias, so an SDP with no media prints only its session
		/// block.
		/// </summary>
		private static void PrintMediaData(Sdp.MediaData media)
		{
            Console.WriteLine( "Media Data:" );
            Console.WriteLine( "    Id: {0}", media.Id );
            Console.WriteLine( "    Clock Offset: {0}", media.ClockOffset );
            Console.WriteLine( "    Title: {0}", media.Title );
            Console.WriteLine( "    Connection Address: {0}", media.ConnectionAddress );
            Console.WriteLine( "    Port: {0}", media.Port );
        }
    }
}
