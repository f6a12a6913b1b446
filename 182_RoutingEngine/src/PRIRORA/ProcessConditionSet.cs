/*
 * Provides a "MAKE" console command that creates a route between a source and a destination. The
 * handler reads the parsed arguments and turns them into an addressed route specifier in one of
 * two ways: it parses both ends as addresses, or it resolves them as domain names through the
 * routing context. It then passes the specifier to the routing server on a background task. A
 * failure to parse or resolve prints a message and ends the command, while route results and
 * errors from the task are printed later from that task.
 */
using System;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using Console = System.Console;

namespace PRIRORA {
    namespace RoutingEngine {
        internal sealed class ProcessConditionSet {
            /// <summary>
            /// These keys link each argument declared in the command definition to its lookup in
            /// the handler, so a key must be identical in both places.
            /// </summary>
            private const string mSourceArgumentKey = "source";
            private const string mDestinationArgumentKey = "destination";
            private const string mClientArgumentKey = "client";
            private const string mReplaceArgumentKey = "replace";
            private readonly IRoutingContext mRoutingContext;

            public ProcessConditionSet( IRoutingContext routingContext ) {
                mRoutingContext = routingContext;
            }

            /// <summary>
            /// A new Cmd is built each time this property is read. Source and destination are
            /// positional and mandatory, -c takes a value, and -r is a flag that carries no value.
            /// </summary>
            public Cmd GenerateToolbar {
                get {
                    return new Cmd( "MAKE",
                                    "Make a route between a source and destination.",
                                    CmdMakeRoute,
                                    new MandatoryArgument(mSourceArgumentKey,"Domain name or address of the source ('host.subhost.slot.name[.component]')" ),
                                    new MandatoryArgument(mDestinationArgumentKey,"Domain name or address of the destination ('host.subhost.slot.name[.component]')" ),
                                    new SwitchValueArgument( 'c', mClientArgumentKey,"Domain name or host ID of the client of the route (local host if not specified)" ),
                                    new SwitchArgument( 'r', mReplaceArgumentKey, "Whether to replace existing routes automatically if necessary." ) );
                }
            }

            private void CmdMakeRoute( UserArgumentValues args ) {
                try {
                    string source;
                    // The return value is not checked for source or destination, because both are
                    // declared as mandatory arguments.
                    args.GetValueForArgument( mSourceArgumentKey,out source );
                    string destination;
                    args.GetValueForArgument( mDestinationArgumentKey,out destination );
                    string client;
                    // When -c is absent, the client defaults to the network manager's local name.
                    if( !args.GetValueForArgument( mClientArgumentKey,out client ) ) {
                        client = mRoutingContext.NetManager.LocalName;
                    }
                    // Replace is true only when the -r switch appears on the command line.
                    bool replace = args.ArgumentIsPresent( mReplaceArgumentKey );

                    AddressedRoutesSpecifier routesSpecifier;
                    Address addressOfSource;
                    // If the source parses as an address, both ends are taken as addresses; the
                    // destination must then parse too. In this addressed path the client option is
                    // not applied; the replace option is.
                    if( Address.TryParse( source,
                                         out addressOfSource ) ) {
                        Address addressOfDestination;
                        if( !Address.TryParse( destination,
                                              out addressOfDestination ) ) {
                            // The message names the client even though the addressed path never
                            // uses it.
                            Console.WriteLine( " Failed to resolve {0} and {1} for {2}.",
                                              source,
                                              destination,
                                              client );
                            return;
                        }
                        routesSpecifier = new AddressedRoutesSpecifier( addressOfSource,
                                                                       addressOfDestination ) { Replace = replace };
                    }
                    else {
                        // In the named path each end is wrapped as a DomainName, and the client
                        // name, the networking layer and the replace flag are set on the
                        // specifier.
                        NamedRoutesSpecifier namedRoutesSpecifier = new NamedRoutesSpecifier( new DomainName( source ),
                                                                                 new DomainName( destination ) ) {
                            ClientName =
                             new DomainName( client ),
                            Layer = Layers.Networking,
                            Replace = replace
                        };
                        var result = mRoutingContext.ResolveToAddressedRoutesSpecifier( namedRoutesSpecifier,
                                                                                       out routesSpecifier );
                        // Any result other than Ok stops the command before a route is attempted,
                        // and the returned code is printed.
                        if( result != Result.Ok ) {
                            Console.WriteLine( " Failed to resolve {0} and {1} for {2}; returned: {3}",
                                              source,
                                              destination,
                                              client,
                                              result );
                            return;
                        }
                    }

                    // Route making runs on a background task, so the handler returns at once and
                    // the output appears later. The outer catch does not see exceptions thrown
                    // inside the task, which is why the task has its own try.
                    Task.Run( () => {
                        try {
                            // The debug name is cleared in the finally block so the pool thread
                            // does not keep this label after the task ends.
                            PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName( "Make Routes from Terminal" );

                            var results = mRoutingContext.RoutingServer.MakeRoutes( routesSpecifier );
                            var sb = new System.Text.StringBuilder();
                            // Each result is appended separated by commas.
                            foreach( var res in results ) {
                                // For results A, B and C this builds "A, B, C". With no results
                                // the printed value is empty.
                                sb.Append( sb.Length > 0 ? ", " : "" ).Append( res );
                            }
                            Console.WriteLine( " Make route between {0} and {1}; returned: {2}",
                                              source,
                                              destination,
                                              sb );
                        }
                        catch( Exception e ) {
                            Console.WriteLine( " Make Routes from Terminal: {0}",
                                              e );
                        }
                        finally {
                            PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                        }
                    } );
                }
                catch( Exception e ) {
                    // This reports only the exception message for failures during argument
                    // reading, parsing or resolution.
                    Console.WriteLine( " Encountered an error making route: {0}", e.Message );
                }
            }
        }
    }
}
