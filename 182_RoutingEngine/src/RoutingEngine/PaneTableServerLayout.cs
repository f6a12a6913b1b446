/*
 * Obtains an entry for a stream arriving at the connection's destination host. An existing
 * matching entry is returned with Result Ok. Otherwise a new entry is requested from the table's
 * editor. Each failure leaves a Result code and returns null.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	class PaneTableServerLayout : DomainLayoutServerLayout
	{
		public PaneTableServerLayout(TemplateListServerLayout context, PRIRORA.RoutingEngine.Route.ConditionSetServerLayout path, ControlAttributeServerLayout origin) : base(context, path)
		{
			this.origin = origin;
		}


		public SymbolScopeServerLayout RegisterAssistant(Connection connection)
		{
			DeploymentEditorServerLayout routingTable = base.ConnectContext(connection.ToTerminal.HostID);
			if (routingTable == null)
			{
				Result = PRIRORA.RoutingEngine.Result.UnknownNode;
				return null;
			}
			ContextStackServerLayout refToNode = origin.DeployIcon as ContextStackServerLayout;
			short num = refToNode.Tx.SlotNumber;
			// An existing entry must match the path's signal and destination and the connection's
			// end terminal. It must also match the origin node's Tx slot, unless the connection is
			// virtual.
			SymbolScopeServerLayout entry = VectorInfoServerLayout.ExitActivator(routingTable, base.Path, connection, num);
			if (entry != null)
			{
				Result = PRIRORA.RoutingEngine.Result.Ok;
				return entry;
			}
			if (routingTable is AssemblyTableServerLayout)
			{
				Result = PRIRORA.RoutingEngine.Result.NoStream;
				return null;
			}
			PathSiteServerLayout routingTableEditor = routingTable as PathSiteServerLayout;
			// A table that is neither AssemblyTableServerLayout nor PathSiteServerLayout leaves
			// entry null, so the call ends with InsufficientResources.
			if (routingTableEditor != null)
			{
				entry = routingTableEditor.CloseFunction.QuoteReference(base.ToggleTemplate, base.Path, connection, num);
			}
			if (entry == null)
			{
				Result = PRIRORA.RoutingEngine.Result.InsufficientResources;
			}
			return entry;
		}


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
