/*
 * Provides a "FILE" console command that takes an action letter and an XML file path. For each
 * call the handler creates an EditorLayoutConditionSet from the routing context and disposes of it
 * when the call ends. The action "r" calls DeleteStore with the path, and "w" calls
 * PublishAssistant with it. A false return from either prints a failure message, and an unknown
 * action prints a hint.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using Console = System.Console;

namespace PRIRORA {
    namespace RoutingEngine {
        internal sealed class StreamSiteConditionSet {
            private readonly IRoutingContext mRoutingContext;
            public StreamSiteConditionSet( IRoutingContext routingContext ) {
                mRoutingContext = routingContext;
            }

            public Cmd PublishAssistant {
                get {
                    return new Cmd( "FILE",
                                    "Read or write all routes from/to file.",
                                    CmdFileStream,
                                    new MandatoryArgument( "action", "Either 'r' for read or 'w' for write" ),
                                    new MandatoryArgument( "filepath", "Path of xml file to read from or write to." ) );
                }
            }

            private void CmdFileStream( UserArgumentValues args ) {
                try {
                string path;
                // If no filepath value is obtained, the command does nothing and prints nothing.
                if( args.GetValueForArgument( "filepath", out path ) ) {
                    string action;
                    args.GetValueForArgument( "action", out action );
                    // The using block disposes of the manager after every call, including when a
                    // call throws.
                    using( var routesManager = new EditorLayoutConditionSet(mRoutingContext) ) {
                        // The match is exact and case-sensitive, so "R" or "read" falls through to
                        // the default branch.
                        switch( action ) {
                            case "r":
                                if( !routesManager.DeleteStore( path ) ) {
                                    Console.WriteLine( "Failed to load routes from path \"{0}\"",
                                                      path );
                                } 
                                break;
                            case "w":
                                if( !routesManager.PublishAssistant( path ) ) {
                                    Console.WriteLine( "Failed to write routes to path \"{0}\"",
                                                      path );
                                }
                                break;
                            default: Console.WriteLine("Read the manual");
                                break;
                        }
                    }
                    
                }
                }
                catch( Exception e ) {
                    // Any exception from the manager is caught here, and only its message is
                    // printed.
                    Console.WriteLine( " Encountered an error: {0}", e.Message );
                }
            }
        }
    }
}
