/*
 * Shared MEF part that wires up each given Blacklight port. It first applies routing through the
 * local terminal and the route factory, then connects the port's input and output channels through
 * the imported connection factories. Ports are handled one after another, and each is fully routed
 * and connected before the next starts.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.Blacklight;
using DspIO;
using PRIRORA.SolraLor.Connections;

using PRIRORA.RoutingEngine;

namespace Blacklight
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class Deployment
	{
		private readonly LocalHostBlacklightConnectionFactory localHostBlacklightConnectionFactory;
		private readonly AssistantLoaderRegistryTree routingService;
		private readonly ConnectionTableRegistryTree routeFactory;
		private readonly ProjectOptionsRegistryTree connectionFactories;

		[ImportingConstructor()]
		private Deployment(LocalHostBlacklightConnectionFactory localHostBlacklightConnectionFactory, AssistantLoaderRegistryTree routingService, ConnectionTableRegistryTree routeFactory, ProjectOptionsRegistryTree connectionFactories) {
			this.localHostBlacklightConnectionFactory = localHostBlacklightConnectionFactory;
			this.routingService = routingService;
			this.routeFactory = routeFactory;
			this.connectionFactories = connectionFactories;
		}

		/// <summary>
		/// An empty sequence does nothing; an exception on one port leaves the later ports
		/// untouched.
		/// </summary>
		public void UnregisterEditor(IEnumerable<PrimaryBlacklightPortDriver> blacklightPortDrivers) {
			foreach(var primaryBlacklightPortDriver in blacklightPortDrivers) {
				ConfigureRouting(primaryBlacklightPortDriver);
				ConnectChannels(primaryBlacklightPortDriver);
			}
		}

		private void ConfigureRouting(PrimaryBlacklightPortDriver primaryBlacklightPortDriver) {
			var terminal = localHostBlacklightConnectionFactory.GetLocalBlacklightTerminal(primaryBlacklightPortDriver);
			routingService.NavigateSolution(terminal, routeFactory);
		}

		/// <summary>
		/// The terminal is fetched again here, independently of ConfigureRouting. Inputs go through
		/// DetachBookmark and outputs through JoinAspect, and the loader is disposed once both
		/// calls return.
		/// </summary>
		private void ConnectChannels(PrimaryBlacklightPortDriver primaryBlacklightPortDriver) {
			var terminal = localHostBlacklightConnectionFactory.GetLocalBlacklightTerminal(primaryBlacklightPortDriver);
			using(var contextLoader = new ContextLoader(primaryBlacklightPortDriver)) {
				GroupRegistryTree.ConnectWindow<MenuSerializerRegistryTree>(connectionFactories.DetachBookmark, terminal, contextLoader.CloseAspectAndTestStream, 0);
				GroupRegistryTree.ConnectWindow<OutlineFactoryRegistryTree>(connectionFactories.JoinAspect, terminal, contextLoader.CloneActionAndTestStream, 0);
			}
		}

	}

}
