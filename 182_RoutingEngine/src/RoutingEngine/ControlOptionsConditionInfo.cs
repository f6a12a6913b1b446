using System;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Represents the \b MAKE command, which makes routes.
	/// </summary>
	internal sealed class ControlOptionsConditionInfo
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="ControlOptionsConditionInfo"/> class.
		/// </summary>
		/// <param name="routingContext">Routing context.</param>
		public ControlOptionsConditionInfo(IRoutingContext routingContext)
		{
			m_RoutingContext = routingContext;
		}

		/// <summary>
		/// Gets the command.
		/// </summary>
		/// <value>The command.</value>
		public Cmd CheckMenu
		{
			get
			{
				// A new Cmd is built on every read. The switch letters 'c' and 'r' and the
				// argument names below must match what InvokeCommand reads.
				return new Cmd("MAKE", "Make routes between sources and destinations.", InvokeCommand,
				               new MandatoryArgument(SourceArgName, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
				               new MandatoryArgument(DestinationArgName, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
				               new SwitchValueArgument('c', ClientArgName, "Domain name or host ID of the client of the route (local host if not specified)"),
				               new SwitchArgument('r', ReplaceArgName, "Whether to replace existing routes automatically if necessary."));
			}
		}

		/// <summary>
		/// Invokes the command.
		/// </summary>
		/// <param name="argValues">Arguments values.</param>
		private void InvokeCommand(UserArgumentValues argValues)
		{
			// Any exception from parsing, resolving or making routes is printed as a message, and
			// the command returns normally.
			try
			{
				String lSourceName;
				argValues.GetValueForArgument(SourceArgName, out lSourceName);
				String lDestinationName;
				argValues.GetValueForArgument(DestinationArgName, out lDestinationName);

				String lClientName;
				// Without the client switch, the local host name is used, so a named specifier
				// always carries a client.
				if (!argValues.GetValueForArgument(ClientArgName, out lClientName))
					lClientName = m_RoutingContext.NetManager.LocalName;

				Boolean lRoutePreExistanceAllowed = argValues.ArgumentIsPresent(ReplaceArgName);

				AddressedRoutesSpecifier lAddressedRoutesSpecifier;
				Address lSource;
				// The source decides the path. If it parses as an address, the destination must
				// parse as an address too; one address and one name cannot be combined.
				if (Address.TryParse(lSourceName, out lSource))
				{
					// Addressed specifier - names not supported here.
					Address lDestination;
					if (!Address.TryParse(lDestinationName, out lDestination))
					{
						Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", lSourceName, lDestinationName, lClientName);
						return;
					}

					lAddressedRoutesSpecifier = new AddressedRoutesSpecifier(lSource, lDestination) { Replace = lRoutePreExistanceAllowed };
				}
				else
				{
					// Client, application layer and the replace switch are carried in the named
					// specifier for the context to use when it resolves it to addresses.
					NamedRoutesSpecifier lNamedRoutesSpecifier = new NamedRoutesSpecifier(new DomainName(lSourceName),
					                                                                      new DomainName(lDestinationName))
					                                             {
						                                             ClientName = new DomainName(lClientName),
						                                             Layer = Layers.Application,
						                                             Replace = lRoutePreExistanceAllowed
					                                             };

					Result lResolveResult = m_RoutingContext.ResolveToAddressedRoutesSpecifier(lNamedRoutesSpecifier, out lAddressedRoutesSpecifier);
					// Any result other than Ok stops before a route is made, and the returned
					// result is shown.
					if (lResolveResult != Result.Ok)
					{
						Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", lSourceName, lDestinationName, lClientName,
						                  lResolveResult);
						return;
					}
				}

				// Each element is one result from MakeRoutes. They are joined below, separated by
				// commas.
				Result[] lMakeRoutesResults = m_RoutingContext.RoutingServer.MakeRoutes(lAddressedRoutesSpecifier);

				StringBuilder lResultsAsString = new StringBuilder();

				foreach (Result lMakeRoutesResult in lMakeRoutesResults)
					lResultsAsString.Append(lResultsAsString.Length > 0 ? ", " : "").Append(lMakeRoutesResult);

				Console.WriteLine(" Make route between {0} and {1}; returned: {2}", lSourceName, lDestinationName, lResultsAsString);
			}
			catch (Exception ex)
			{
				Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
			}
		}


		/// <summary>
		/// The \c SOURCE argument.
		/// </summary>
		private const String SourceArgName = "source";
		/// <summary>
		/// The \c DESTINATION argument.
		/// </summary>
		private const String DestinationArgName = "destination";
		/// <summary>
		/// The \c CLIENT argument.
		/// </summary>
		private const String ClientArgName = "client";
		/// <summary>
		/// The \c REPLACE argument.
		/// </summary>
		private const String ReplaceArgName = "replace";

		/// <summary>
		/// Routing context.
		/// </summary>
		private readonly IRoutingContext m_RoutingContext;
	}
}
