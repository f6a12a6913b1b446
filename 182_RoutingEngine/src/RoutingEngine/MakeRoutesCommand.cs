/*
 * Registers a terminal command that makes one route per index in an inclusive range, substituting
 * each index for the ".X" placeholder in a source pattern and a destination pattern. The Cmd
 * property builds the command description and points it at CommandHandler. CommandHandler reads
 * the arguments on the caller's thread, then hands the whole loop to a background task. Each
 * iteration turns the two strings into an addressed specifier, either by parsing them directly or
 * by resolving them as domain names, then asks the routing server to make the routes and prints
 * the results.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	internal sealed class MakeRoutesCommand
	{
		const string OptionSourceAddress = "source";
		const string OptionDestinationAddress = "destination";
		const string OptionMinIndex = "min index";
		const string OptionMaxIndex = "max index";
		const string OptionClient = "client";
		const string OptionReplace = "replace";

		/// <summary>
		/// Supplies the network manager for the default client, name resolution, and the routing
		/// server used by every iteration.
		/// </summary>
		readonly IRoutingContext routingContext;

		public MakeRoutesCommand( IRoutingContext anRoutingContext )
		{
			routingContext = anRoutingContext;
		}

		public Cmd Cmd
		{
			get
			{
				return new Cmd(
					"MAKERange",
					"Make routes between contiguous sources and destinations.",
					CommandHandler,
					new Argument[]
					{
						new MandatoryArgument( OptionSourceAddress,
							"Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\"" +
							" specifies the range element."
						),
						new MandatoryArgument( OptionDestinationAddress,
							"Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\"" +
							" specifies the range element."
						),
						new MandatoryArgument( OptionMinIndex,
							"Minimum value for X."
						),
						new MandatoryArgument( OptionMaxIndex,
							"Maximum value for X."
						),
						new SwitchValueArgument( 'c', OptionClient,
							"Domain name or host ID of the client of the route (local host if not specified)"
						),
						new SwitchArgument( 'r',OptionReplace,
							"Whether to replace existing routes automatically if necessary."
						)
					}
				);
			}
		}

		void CommandHandler( UserArgumentValues anArgVs )
		{
			try
			{
				string sourceString;
				if( !anArgVs.GetValueForArgument( OptionSourceAddress, out sourceString ) )
					PriroraAssert.Assert( false, "Source I/O argument not supplied" );
				// A missing ".X" only prints a warning and the command still runs, so every index
				// then uses the same unchanged string.
				if( !sourceString.Contains( ".X" ) )
					Console.WriteLine( "Source range element not found" );
				string destString;
				if( !anArgVs.GetValueForArgument( OptionDestinationAddress, out destString ) )
					PriroraAssert.Assert( false, "Destination I/O argument not supplied" );
				if( !destString.Contains( ".X" ) )
					Console.WriteLine( "Destination range element not found" );
				int minIndex;
				if( !anArgVs.GetInt32ValueForArgument( OptionMinIndex, out minIndex ) )
					PriroraAssert.Assert( false, "Min index argument not supplied" );
				int maxIndex;
				if( !anArgVs.GetInt32ValueForArgument( OptionMaxIndex, out maxIndex ) )
					PriroraAssert.Assert( false, "Max index argument not supplied" );
				string algorithm;
				// Without the client switch the local host name is used; this value only reaches
				// the named-specifier path below.
				if( !anArgVs.GetValueForArgument( OptionClient, out algorithm ) )
					algorithm = routingContext.NetManager.LocalName;
				bool replace = anArgVs.ArgumentIsPresent( OptionReplace );

				// The work runs on a pool task, so the handler returns at once and the outer catch
				// sees only argument errors. Failures inside the loop reach the inner catch
				// instead.
				Task.Run(
					() =>
					{
						try
						{
							ThreadManager.AddAndSetDebugName( "Make Routes from Terminal" );

							// The range is inclusive, and the loop runs zero times when the
							// minimum exceeds the maximum.
							for( int i = minIndex; i <= maxIndex; i++ )
							{
								AddressedRoutesSpecifier addressedRsp;

								// Every ".X" occurrence is replaced, so "h.s.X.in" with indices 1
								// to 3 yields "h.s.1.in", "h.s.2.in" and "h.s.3.in".
								string sourceStr = sourceString.Replace( ".X", string.Format( ".{0}", i ) );
								string destStr = destString.Replace( ".X", string.Format( ".{0}", i ) );
								Address sourceAddress;
								// If the source parses as an address, the address path is taken
								// and the destination must parse too. Otherwise both strings are
								// treated as domain names, and only that path attaches the client
								// and replace values.
								if( Address.TryParse( sourceStr, out sourceAddress ) )
								{
									Address destAddress;
									if( !Address.TryParse( destStr, out destAddress ) )
									{
										Console.WriteLine(
											" Failed to resolve {0} and {1} for {2}.",
											sourceStr, destStr, algorithm
										);
										// Returning here ends the whole task, so the remaining
										// indices are not attempted.
										return;
									}
									addressedRsp = new AddressedRoutesSpecifier( sourceAddress, destAddress );
								}
								else
								{
									var namedRsp =
										new NamedRoutesSpecifier( new DomainName( sourceStr ), new DomainName( destStr ) )
										{
											ClientName = new DomainName( algorithm ),
											Layer = Layers.P2P,
											Replace = replace
										};
									Result resolveResult = routingContext.ResolveToAddressedRoutesSpecifier(
										namedRsp, out addressedRsp
									);
									if( resolveResult != Result.Ok )
									{
										Console.WriteLine(
											" Failed to resolve {0} and {1} for {2}; returned: {3}",
											sourceStr, destStr, algorithm, resolveResult
										);
										return;
									}
								}

								Result[] resultsArray = routingContext.RoutingServer.MakeRoutes( addressedRsp );

								// The separator is added only once the builder already holds text,
								// so results A and B print as "A, B".
								var sb = new StringBuilder();
								// Results are appended separated by commas.
								foreach( Result result in resultsArray )
									sb.Append( sb.Length > 0 ? ", " : "" ).Append( result );

								Console.WriteLine(
									" Make route between {0} and {1}; returned: {2}",
									sourceStr, destStr, sb
								);
							}
						}
						catch( Exception ex )
						{
							Console.WriteLine( " Make Routes from Terminal: {0}", ex );
						}
						finally
						{
							// Runs on both success and exception, so the debug name set at the
							// start of the task does not outlive it.
							ThreadManager.ClearDebugName();
						}
					}
				);
			}
			catch( Exception ex )
			{
				Console.WriteLine( " Encountered an error making route: {0}", ex.Message );
			}
		}
	}
}
