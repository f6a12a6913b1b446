/*
 * Finds an entry for a stream passing through one host, from an incoming to an outgoing
 * connection. The shared host's table and the next host's table are both looked up. An entry
 * already bound to the origin's node is reused, otherwise a free entry on matching terminals is
 * taken. Each failure sets Result and returns null.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using System;

namespace PRIRORA.RoutingEngine
{
	class DockingPaneLayoutServerLayout : DomainLayoutServerLayout
	{
		public DockingPaneLayoutServerLayout(TemplateListServerLayout context, PRIRORA.RoutingEngine.Route.ConditionSetServerLayout path, ControlAttributeServerLayout origin) : base(context, path)
		{
			this.origin = origin;
		}


		/// <summary>
		/// Both connections must meet at the same host, otherwise an ArgumentException is thrown
		/// instead of a result code.
		/// </summary>
		DeploymentEditorServerLayout GetSharedTable(Connection incoming, Connection outgoing)
		{
			PRIRORA.SolraLor.HostID hostID = incoming.ToTerminal.HostID;
			if (hostID != outgoing.FromTerminal.HostID)
			{
				throw new ArgumentException("Invalid combination of connections");
			}
			return base.ConnectContext(hostID);
		}


		public ViewInvokerServerLayout AddMemory(Connection incoming, Connection outgoing)
		{
			DeploymentEditorServerLayout routingTable = GetSharedTable(incoming, outgoing);
			if (routingTable == null)
			{
				Result = PRIRORA.RoutingEngine.Result.UnknownNode;
				return null;
			}
			DeploymentEditorServerLayout routingTable2 = base.ConnectContext(outgoing.ToTerminal.HostID);
			if (routingTable2 == null)
			{
				Result = PRIRORA.RoutingEngine.Result.UnknownNode;
				return null;
			}
			// A next host whose table is an AssemblyTableServerLayout is refused with
			// NotSupported.
			if (routingTable2 is AssemblyTableServerLayout)
			{
				Result = PRIRORA.RoutingEngine.Result.NotSupported;
				return null;
			}
			PathSiteServerLayout routingTableEditor = routingTable as PathSiteServerLayout;
			if (routingTableEditor == null)
			{
				Result = PRIRORA.RoutingEngine.Result.NoStream;
				return null;
			}
			ContextStackServerLayout refToNode = origin.DeployIcon as ContextStackServerLayout;
			// The origin node's Tx slot narrows the free-entry search only when the incoming
			// connection is not virtual.
			short num = refToNode.Tx.SlotNumber;
			ViewInvokerServerLayout entry = VectorInfoServerLayout.GenerateDockingPane(routingTable, refToNode, outgoing);
			if (entry == null)
			{
				entry = VectorInfoServerLayout.DisableWindow(routingTableEditor, incoming, num, outgoing);
			}
			if (entry == null)
			{
				Result = PRIRORA.RoutingEngine.Result.InsufficientResources;
			}
			return entry;
		}


		/// <summary>
		/// Drops the origin reference when disposing, and the finally block lets base cleanup run
		/// in every case.
		/// </summary>
		protected override void ConnectProject(bool disposing)
		{
			try
			{
				if (disposing)
				{
					origin = null;
				}
			}
			finally
			{
				base.ConnectProject(disposing);
			}
		}


		ControlAttributeServerLayout origin;
	}
}
