/*
 * Implements a console "Routables" command that reports which DSP sources and destinations belong
 * to an I/O Net domain, or which domain the soundcard input or output at a given index is
 * registered under. NamedDspObject<T> pairs a routable leg with the domain name it resolves to.
 * Its nested Factory builds these pairs from a Domain or from a RoutableLeg through a Registry<T>.
 * DspRoutablesCommandBase holds one factory for sources and one for dests, built from the
 * DspIoRegistry given to its constructor, and turns the component domains nested under an address
 * into distinct named objects. RoutablesCommand reads the user's arguments and prints the results
 * through those base helpers.
 */
namespace DspIO
{
    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>
    /// Equality and hashing both use the leg and the domain name, so two instances built separately
    /// from the same routable, leg and name compare equal; the Distinct calls in
    /// DspRoutablesCommandBase rely on this.
    /// </summary>
    internal class NamedDspObject<T> : IEquatable<NamedDspObject<T>> where T : class, IRoutable
    {
        public NamedDspObject( )
        {
            /* pass */
        }
        /// <summary>
        /// The setter is private, so only code inside NamedDspObject&lt;T&gt;, such as the Factory
        /// object initializers, assigns it; an instance made with the public constructor leaves it
        /// null.
        /// </summary>
        public RoutableLeg<T> DspObject
        {
            get
            {
                return dspObject;
            }
            private set
            {
                dspObject = value;
            }
        }
        public DomainName DomainName
        {
            get
            {
                return domainName;
            }
            private set
            {
                domainName = value;
            }
        }
        public override bool Equals( object obj )
        {
            return Equals( obj as NamedDspObject<T> );
        }
        public bool Equals( NamedDspObject<T> other )
        {
            if ( other == null )
            {
                return false;
            }
            // Both sides are cast to object so this is a plain reference check, a shortcut before
            // comparing members.
            if ( (object) this == (object) other )
            {
                return true;
            }
            return object.Equals( DspObject , other.DspObject ) && object.Equals( DomainName , other.DomainName );
        }
        public override int GetHashCode( )
        {
            // Uses the same two members as Equals, so equal instances hash alike; a null member
            // contributes 0, and the leg's hash is multiplied by 397 before the XOR with the
            // name's hash.
            return ( ( DspObject != null ) ? DspObject.GetHashCode() : 0 ) * 397 ^ ( ( DomainName != ( DomainName ) null ) ? DomainName.GetHashCode() : 0 );
        }
        public override string ToString( )
        {
            // Renders as name, routable and leg, e.g. name X at leg 2 gives "X (<routable> [leg
            // 2])"; DspObject must be set, because its members are read here.
            return string.Format( "{0} ({1} [leg {2}])" , (object) DomainName , (object) DspObject.Routable , (object) DspObject.Leg );
        }
        private RoutableLeg<T> dspObject;
        private DomainName domainName;
        public class Factory
        {
            private readonly Registry<T> registry;
            public Factory( Registry<T> registry )
            {
                PriroraAssert.Assert( registry != null , "registry != null" );
                this.registry = registry;
            }
            public DomainsManager DomainsManager
            {
                get
                {
                    return registry.DomainsManager;
                }
            }
            /// <summary>
            /// Returns null when the registry has no routable at the domain's address. Otherwise it
            /// pairs the routable and the leg number that GetByAddress reports with the name looked
            /// up for that same address.
            /// </summary>
            public NamedDspObject<T> Create( Domain domain )
            {
                PriroraAssert.Assert( domain != null , "domain != null" );
                int leg;
                T routable = registry.GetByAddress( domain.Address , out leg );
                if ( routable == null )
                {
                    return null;
                }
                return new NamedDspObject<T>
                {
                    DomainName = DomainsManager.Lookup( domain.Address ) ,
                    DspObject = new RoutableLeg<T>( routable , leg )
                };
            }
            /// <summary>
            /// Works in the opposite direction, from a leg to a name. The routable's registered
            /// address is used as is when it already names a component; otherwise a nested address
            /// is built from it with the leg number.
            /// </summary>
            public NamedDspObject<T> Create( RoutableLeg<T> leg )
            {
                Address address = registry.GetAddress( leg.Routable );
                // A fully masked address is treated as having no domain, so no named object is
                // produced.
                if ( address.IsFullyMasked )
                {
                    return null;
                }
                if ( !address.IsComponent )
                {
                    // The leg number is narrowed to ushort to form the nested component address,
                    // with IoStyle.None.
                    address = address.CreateNested( ( ushort ) leg.Leg , RoutingAssignerArgs.IoStyle.None );
                }
                DomainName domainName = DomainsManager.Lookup( address );
                return new NamedDspObject<T>
                {
                    DomainName = domainName , 
                    DspObject = leg
                };
            }
        }
    }
    /// <summary>
    /// Shared base for DSP I/O query commands. The two factories are built once in the constructor
    /// and reused by every lookup.
    /// </summary>
    internal abstract class DspRoutablesCommandBase
    {
        public const string DomainNameArgument = "domainName";
        public const string SourcesArgument = "sources";
        public const string DestsArgument = "dests";
        private readonly DspIoRegistry dspIoRegistry;
        private readonly NamedDspObject<IDspSource>.Factory namedSourceFactory;
        private readonly NamedDspObject<IDspDest>.Factory namedDestFactory;
        protected DspRoutablesCommandBase( DspIoRegistry dspIoRegistry )
        {
            this.dspIoRegistry = dspIoRegistry;
            // These lines read the DspIoRegistry property, which returns the field assigned just
            // above, so they must stay after that assignment.
            namedSourceFactory = new NamedDspObject<IDspSource>.Factory( DspIoRegistry.Sources );
            namedDestFactory = new NamedDspObject<IDspDest>.Factory( DspIoRegistry.Dests );
        }
        public DspIoRegistry DspIoRegistry
        {
            get
            {
                return dspIoRegistry;
            }
        }
        public DomainsManager DomainsManager
        {
            get
            {
                return DspIoRegistry.DomainsManager;
            }
        }
        public NamedDspObject<IDspSource>.Factory NamedSourceFactory
        {
            get
            {
                return namedSourceFactory;
            }
        }
        public NamedDspObject<IDspDest>.Factory NamedDestFactory
        {
            get
            {
                return namedDestFactory;
            }
        }
        /// <summary>
        /// Walks the domains nested under address with IoStyle.Rx and keeps only component domains.
        /// It turns each into a named source, drops those the registry does not know (Create
        /// returns null), and removes duplicates through NamedDspObject equality. The query is lazy
        /// and runs again each time it is enumerated.
        /// </summary>
        public IEnumerable<NamedDspObject<IDspSource>> GetNamedSources( Address address )
        {
            // Precondition: callers must pass an address that resolved, not a fully masked one.
            PriroraAssert.Assert( !address.IsFullyMasked , "!address.IsFullyMasked" );
            return DomainsManager.GetNestedDomains( address , RoutingAssignerArgs.IoStyle.Rx ).Where( domain => domain.Address.IsComponent ).Select( NamedSourceFactory.Create ).WhereNotNull().Distinct();
        }
        /// <summary>
        /// Same pipeline as GetNamedSources, but with IoStyle.Tx and the dest factory.
        /// </summary>
        public IEnumerable<NamedDspObject<IDspDest>> GetNamedDests( Address address )
        {
            PriroraAssert.Assert( !address.IsFullyMasked , "!address.IsFullyMasked" );
            return DomainsManager.GetNestedDomains( address , RoutingAssignerArgs.IoStyle.Tx ).Where( domain => domain.Address.IsComponent ).Select( NamedDestFactory.Create ).WhereNotNull().Distinct();
        }
    }
    internal class RoutablesCommand : DspRoutablesCommandBase
    {
        private const string IndexArgument = "index";
        internal RoutablesCommand( DspIoRegistry dspIoRegistry ) : base( dspIoRegistry )
        {
            /* pass */
        }
        /// <summary>
        /// A new Cmd is built on every read. The -i index is consulted only when no domain name is
        /// given, as OnCommand shows.
        /// </summary>
        public CmdBase Command
        {
            get
            {
                CmdBase command = new Cmd( "Routables" , "Queries associations between DSP routables and I/O Net domains." , OnCommand , new OptionalArgument( DspRoutablesCommandBase.DomainNameArgument , "I/O Net domain within which to display associated DSP routables." ) , new SwitchValueArgument( 'i' , RoutablesCommand.IndexArgument , "Zero-based index of OCP soundcard I/O (trumped by domainName)." ) , new SwitchArgument( 's' , DspRoutablesCommandBase.SourcesArgument , "Show source(s)" ) , new SwitchArgument( 'd' , DspRoutablesCommandBase.DestsArgument , "Show destination(s)" ) );
                return command;
            }
        }
        private void OnCommand( UserArgumentValues arguments )
        {
            try
            {
                // Giving neither switch shows both. With -s alone, dests are skipped (false ||
                // !true is false); with -d alone, sources are skipped; with both switches, both
                // are printed.
                bool showSources = arguments.ArgumentIsPresent( DspRoutablesCommandBase.SourcesArgument ) , showDests = arguments.ArgumentIsPresent( DspRoutablesCommandBase.DestsArgument );
                string domainName;
                int index;
                // A domain name takes precedence: this branch always returns, so any index
                // argument is ignored.
                if ( arguments.GetValueForArgument( DspRoutablesCommandBase.DomainNameArgument , out domainName ) )
                {
                    Address address = DomainsManager.Resolve( new DomainName( domainName ) , RoutingAssignerArgs.IoStyle.None );
                    // A fully masked address from Resolve means the name did not resolve; it is
                    // reported and nothing else runs.
                    if ( address.IsFullyMasked )
                    {
                        global::System.Console.WriteLine( "Error: could not resolve domain name \"" + domainName + "\"" );
                        return;
                    }
                    if ( showSources || !showDests )
                    {
                        ShowSources( address );
                    }
                    if ( showDests || !showSources )
                    {
                        ShowDests( address );
                    }
                    return;
                }
                // With no domain name, the index is the only remaining input, so an index that
                // cannot be read as an Int32 ends the command.
                if ( !arguments.GetInt32ValueForArgument( RoutablesCommand.IndexArgument , out index ) )
                {
                    global::System.Console.WriteLine( "Invalid arguments" );
                    return;
                }
                if ( showSources || !showDests )
                {
                    ShowCardInput( index );
                }
                if ( showDests || !showSources )
                {
                    ShowCardOutput( index );
                }
            }
            catch ( global::System.Exception exception )
            {
                // Any exception from the lookups ends the command with its message printed rather
                // than passing it to the caller.
                global::System.Console.WriteLine( "Encountered an error querying DSP I/O: " + exception.Message );
            }
        }
        private void ShowSources( Address address )
        {
            PriroraAssert.Assert( !address.IsFullyMasked );
            // ToArray evaluates the lazy query once, so the empty check and the printing below
            // both use the same results.
            NamedDspObject<IDspSource>[] sources = GetNamedSources( address ).ToArray();
            if ( sources.Length == 0 )
            {
                global::System.Console.WriteLine( "No sources." );
                return;
            }
            global::System.Console.WriteLine( "Sources:" );
            // IconTreeActivityQueue.FindStore turns the array into the text lines printed under
            // the heading.
            foreach ( string line in IconTreeActivityQueue.FindStore( sources ) )
            {
                global::System.Console.WriteLine( line );
            }
        }
        private void ShowDests( Address address )
        {
            PriroraAssert.Assert( !address.IsFullyMasked );
            NamedDspObject<IDspDest>[] dests = GetNamedDests( address ).ToArray();
            if ( dests.Length == 0 )
            {
                global::System.Console.WriteLine( "No destinations." );
                return;
            }
            global::System.Console.WriteLine( "Destinations:" );
            foreach ( string line in IconTreeActivityQueue.FindStore( dests ) )
            {
                global::System.Console.WriteLine( line );
            }
        }
        private void ShowCardInput( int index )
        {
            // Looks up the card input by index directly rather than through a domain, then asks
            // the source registry which domain it is registered under; success prints as input :=
            // "name".
            RoutableDspCardInput input = RoutableDspCardInput.Get( index );
            if ( input == null )
            {
                global::System.Console.WriteLine( string.Format( "No DSP card input is associated with index {0}" , (object) index ) );
                return;
            }
            Domain domain = DspIoRegistry.Sources.GetDomain( (IDspSource) input );
            if ( domain == null )
            {
                global::System.Console.WriteLine( string.Format( "DSP card input {0} is not associated with any registered I/O domain" , (object) input ) );
                return;
            }
            global::System.Console.WriteLine( string.Format( "{0} := \"{1}\"" , (object) input , (object) DomainsManager.Lookup( domain.Address ) ) );
        }
        /// <summary>
        /// Mirrors ShowCardInput, using RoutableDspCardOutput and the dest registry.
        /// </summary>
        private void ShowCardOutput( int index )
        {
            RoutableDspCardOutput output = RoutableDspCardOutput.Get( index );
            if ( output == null )
            {
                global::System.Console.WriteLine( string.Format( "No DSP card output is associated with index {0}" , (object) index ) );
                return;
            }
            Domain domain = DspIoRegistry.Dests.GetDomain( (IDspDest) output );
            if ( domain == null )
            {
                global::System.Console.WriteLine( string.Format( "DSP card output {0} is not associated with any registered I/O domain" , (object) output ) );
                return;
            }
            global::System.Console.WriteLine( string.Format( "{0} := \"{1}\"" , (object) output , (object) DomainsManager.Lookup( domain.Address ) ) );
        }
    }
}
