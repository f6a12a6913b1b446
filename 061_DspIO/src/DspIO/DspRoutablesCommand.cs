/*
 * Implements the console "Routables" command, which prints the DSP sources and destinations tied
 * to an I/O Net domain, or the domain tied to one soundcard input or output. OnCommand reads the
 * switches, and when neither -s nor -d is given it shows both directions. A domain name takes
 * precedence over an index. The domain path resolves the name through DomainsManager and lists
 * segments from the base class's GetSourceSegments and GetDestSegments. The index path fetches the
 * card input or output and looks up its domain in the registry. Any exception is caught and only
 * its message is printed.
 */
namespace DspIO
{
    using System;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;

    using static PRIRORA.NetworkTypes.RoutingAssignerArgs;

    internal class DspRoutablesCommand : DspRoutablesCommandBase
    {
        /// <summary>
        /// Long form of the -i switch, and also the key passed to GetInt32ValueForArgument, so the
        /// two must stay the same string.
        /// </summary>
        private const string index = "index";

        internal DspRoutablesCommand( DspIoRegistry routables )
            : base( routables )
        {
        }

        /// <summary>
        /// Each read builds a new Cmd; the argument names used here are the same constants
        /// OnCommand queries, so renaming one side breaks the lookup.
        /// </summary>
        public CmdBase Command
            => new Cmd(
                commandName: "Routables",
                commandDescription: "Queries associations between DSP routables and I/O Net domains.",
                method: this.OnCommand,
                new OptionalArgument( domainName, "I/O Net domain within which to display associated DSP routables." ),
                new SwitchValueArgument( shortForm: 'i', fullForm: index, description: "Zero-based index of OCP soundcard I/O (trumped by domainName)." ),
                new SwitchArgument( shortForm: 's', fullForm: sources, description: "Show source(s)" ),
                new SwitchArgument( shortForm: 'd', fullForm: dests, description: "Show destination(s)" ) );

        private void OnCommand( UserArgumentValues args )
        {
            try
            {
                bool showSources = args.ArgumentIsPresent( sources );
                bool showDests = args.ArgumentIsPresent( dests );

                // Checked before the index, so when both are given the index is ignored, as the
                // switch description says.
                if (args.GetValueForArgument( DspRoutablesCommandBase.domainName, out string domainName ))
                {
                    Address address = this.DomainsManager.Resolve( new DomainName( domainName ) );

                    // A fully masked address is how a failed Resolve shows up here; it must be
                    // rejected before ShowSources and ShowDests, which assert against it.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine( $"Error: could not resolve domain name \"{domainName}\"" );
                        return;
                    }

                    // The condition reduces to showSources || !showDests: no switches shows both,
                    // -d alone shows only destinations, and -s -d shows both.
                    if (showSources || (!showSources && !showDests))
                    {
                        this.ShowSources( address );
                    }

                    if (showDests || (!showSources && !showDests))
                    {
                        this.ShowDests( address );
                    }
                }
                else if (args.GetInt32ValueForArgument( DspRoutablesCommand.index, out int index ))
                {
                    if (showSources || (!showSources && !showDests))
                    {
                        this.ShowCardInput( index );
                    }

                    if (showDests || (!showSources && !showDests))
                    {
                        this.ShowCardOutput( index );
                    }
                }
                else
                {
                    Console.WriteLine( "Invalid arguments" );
                }
            }
            catch (Exception x)
            {
                Console.WriteLine( "Encountered an error querying DSP I/O: " + x.Message );
            }
        }

        private void ShowSources( Address address )
        {
            PriroraAssert.Assert( !address.IsFullyMasked );
            // Materialized so the query from the base class runs once, and its Length can be
            // tested before anything is printed.
            PageSerializerOutlineAttribute<IDspSource>[] sourceSegments = this.GetSourceSegments( address ).ToArray();

            if (sourceSegments.Length == 0)
            {
                Console.WriteLine( "No sources." );
                return;
            }

            Console.WriteLine( "Sources:" );

            // Every string from ReplacePage goes on its own line under the "Sources:" heading.
            foreach (string session in MenuItemOutlineAttribute.ReplacePage<IDspSource>( sourceSegments ))
            {
                Console.WriteLine( session );
            }
        }

        private void ShowDests( Address address )
        {
            PriroraAssert.Assert( !address.IsFullyMasked );
            PageSerializerOutlineAttribute<IDspDest>[] destSegments = this.GetDestSegments( address ).ToArray();

            if (destSegments.Length == 0)
            {
                Console.WriteLine( "No destinations." );
                return;
            }

            Console.WriteLine( "Destinations:" );

            foreach (string session in MenuItemOutlineAttribute.ReplacePage<IDspDest>( destSegments ))
            {
                Console.WriteLine( session );
            }
        }

        private void ShowCardInput( int index )
        {
            // A null return means no input is mapped to this index, for example a negative or
            // out-of-range value.
            RoutableDspCardInput input = RoutableDspCardInput.Get( index );

            if (input is null)
            {
                Console.WriteLine( $"No DSP card input is associated with index {index}" );
                return;
            }

            // Inputs are looked up in the Sources registry and outputs in Dests, matching the
            // direction each card side carries.
            Domain domain = this.DspIoRegistry.Sources.GetDomain( input );

            if (domain is null)
            {
                Console.WriteLine( $"DSP card input {input} is not associated with any registered I/O domain" );
                return;
            }

            // Prints the card input, then the domain's name that DomainsManager gives for its
            // address, in quotes.
            Console.WriteLine( $"{input} := \"{this.DomainsManager.Lookup( domain.Address )}\"" );
        }

        private void ShowCardOutput( int index )
        {
            RoutableDspCardOutput output = RoutableDspCardOutput.Get( index );

            if (output is null)
            {
                Console.WriteLine( $"No DSP card output is associated with index {index}" );
                return;
            }

            Domain domain = this.DspIoRegistry.Dests.GetDomain( output );

            if (domain is null)
            {
                Console.WriteLine( $"DSP card output {output} is not associated with any registered I/O domain" );
                return;
            }

            Console.WriteLine( $"{output} := \"{this.DomainsManager.Lookup( domain.Address )}\"" );
        }
    }
}
