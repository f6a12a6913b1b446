/*
 * Extension queries over a routing table's four entry collections, used to find existing or free
 * entries for a path or a connection. Each lookup filters with LINQ and returns the first match or
 * null, and callers treat null as not found and pick a result code. Slot filters are composed
 * lazily before FirstOrDefault runs them.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.Route;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    public static class VectorInfoServerLayout
    {
        /// <summary>
        /// Passes all four collections to DeploymentTableServerLayout.EnablePane as one array.
        /// </summary>
        internal static IEnumerable<DiskSetServerLayout> SearchPartition(this DeploymentEditorServerLayout table)
        {
            return DeploymentTableServerLayout.EnablePane<DiskSetServerLayout>(new IEnumerable<DiskSetServerLayout>[]
            {
                table.CleanAddin, table.AttachNode, table.InsertSymbol, table.CheckMenuItem
            });
        }


        /// <summary>
        /// Only AttachNode and InsertSymbol, seen as ContextStackServerLayout; SortReference reads
        /// their Tx side.
        /// </summary>
        internal static IEnumerable<ContextStackServerLayout> DeployIcon(this DeploymentEditorServerLayout table)
        {
            return DeploymentTableServerLayout.EnablePane<ContextStackServerLayout>(new IEnumerable<ContextStackServerLayout>[]
            {
                table.AttachNode, table.InsertSymbol
            });
        }


        /// <summary>
        /// Only CheckMenuItem and InsertSymbol, seen as RegistryServerLayout; SortReference reads
        /// their Rx side.
        /// </summary>
        internal static IEnumerable<RegistryServerLayout> PrintStub(this DeploymentEditorServerLayout table)
        {
            return DeploymentTableServerLayout.EnablePane<RegistryServerLayout>(new IEnumerable<RegistryServerLayout>[]
            {
                table.CheckMenuItem, table.InsertSymbol
            });
        }


        /// <summary>
        /// Signal, source and destination must all match; the first such CleanAddin entry is
        /// returned.
        /// </summary>
        internal static InternalStream DisconnectAspect(this DeploymentEditorServerLayout table, ConditionSetServerLayout path)
        {
            return (from x in table.CleanAddin
            where x.Signal == path.Signal && x.Source == path.Source && x.Destination == path.Destination
            select x).FirstOrDefault<InternalStream>();
        }


        /// <summary>
        /// Destination is not compared: an AttachNode entry matches on signal, source, and a Tx
        /// terminal equal to the connection's start terminal.
        /// </summary>
        internal static SelectionTokenServerLayout QuoteReference(this DeploymentEditorServerLayout table,
                                                  ConditionSetServerLayout path,
                                                  Connection connection)
        {
            return (from x in table.AttachNode
                   where x.Signal == path.Signal && x.Source == path.Source &&
                	 x.Tx.Terminal.Equals(connection.FromTerminal)
                   select x).FirstOrDefault<SelectionTokenServerLayout>();
        }


        /// <summary>
        /// Only free entries, whose ListFile is null, can match. With next given, this is an
        /// InsertSymbol entry receiving on the connection's end terminal and sending on next's
        /// start terminal. Without next, it is a CheckMenuItem entry receiving at the path's
        /// destination address on that terminal.
        /// </summary>
        public static RegistryServerLayout UncheckMethod(this DeploymentEditorServerLayout table,
                                                              ConditionSetServerLayout path, Connection connection, Connection next = null)
        {
            Terminal destination = connection.ToTerminal;
            if (next != null)
            {
                return (from x in table.InsertSymbol
                       where ((RegistryServerLayout)x).ListFile == null && x.Signal == path.Signal &&
                             x.Rx.Terminal.Equals(destination) && x.Tx.Terminal.Equals(next.FromTerminal)
                       select x).FirstOrDefault<ViewInvokerServerLayout>();
            }
            return (from x in table.CheckMenuItem
                   where ((RegistryServerLayout)x).ListFile == null && x.Signal == path.Signal &&
                         x.Rx.Address == path.Destination && x.Rx.Terminal.Equals(destination)
                   select x).FirstOrDefault<SymbolScopeServerLayout>();
        }


        /// <summary>
        /// Finds an InsertSymbol entry already bound to the node, with ListFile equal to it, that
        /// sends on the connection's start terminal; AddMemory tries this before looking for a free
        /// entry.
        /// </summary>
        internal static ViewInvokerServerLayout GenerateDockingPane(this DeploymentEditorServerLayout table,
                                                               ContextStackServerLayout node, Connection connection)
        {
            return (from x in table.InsertSymbol
                   where node.Equals((object)((RegistryServerLayout)x).ListFile) && x.Tx.Terminal.Equals(connection.FromTerminal)
                   select x).FirstOrDefault<ViewInvokerServerLayout>();
        }


        /// <summary>
        /// Free InsertSymbol entry bridging the two connections; Rx slot must equal slot only when
        /// incoming is not virtual, so a virtual input accepts any slot.
        /// </summary>
        public static ViewInvokerServerLayout DisableWindow(this DeploymentEditorServerLayout table, Connection incoming, short slot, Connection outgoing)
        {
            IEnumerable<ViewInvokerServerLayout> enumerable = from x in table.InsertSymbol
            where x.Rx.Terminal.Equals(incoming.ToTerminal) && x.Tx.Terminal.Equals(outgoing.FromTerminal) &&
                  ((RegistryServerLayout)x).ListFile == null
            select x;
            if (!incoming.IsVirtual)
            {
                enumerable = from x in enumerable
                where x.Rx.SlotNumber == slot
                select x;
            }
            return enumerable.FirstOrDefault<ViewInvokerServerLayout>();
        }


        /// <summary>
        /// Unlike UncheckMethod, ListFile is not checked, so bound CheckMenuItem entries also
        /// match; slot is ignored for virtual connections.
        /// </summary>
        internal static SymbolScopeServerLayout ExitActivator(this DeploymentEditorServerLayout table, ConditionSetServerLayout path,
                                                             Connection connection, short slot)
        {
            IEnumerable<SymbolScopeServerLayout> enumerable = from x in table.CheckMenuItem
            where x.Signal == path.Signal && x.Destination == path.Destination && x.Rx.Terminal.Equals(connection.ToTerminal)
            select x;
            if (!connection.IsVirtual)
            {
                enumerable = from x in enumerable
                where x.Rx.SlotNumber == slot
                select x;
            }
            return enumerable.FirstOrDefault<SymbolScopeServerLayout>();
        }


		/// <summary>
		/// Lists slot numbers in use on the connection's port. OneWay gives the Tx slots of
		/// AttachNode and InsertSymbol entries on its start port. TwoWay gives the Rx slots of
		/// CheckMenuItem and InsertSymbol entries on its end port. Duplicates are kept.
		/// </summary>
		public static short[] SortReference(this DeploymentEditorServerLayout table, Connection connection)
		{
			switch (connection.SignalFlows)
			{
				case SignalFlows.OneWay:
					return (from x in DeployIcon(table)
						   where x.Tx.Terminal.Port == connection.FromTerminal.Port
						   select x).Select(x => x.Tx.SlotNumber).ToArray<short>();
				case SignalFlows.TwoWay:
					return (from x in PrintStub(table)
						   where x.Rx.Terminal.Port == connection.ToTerminal.Port
						   select x).Select(x => x.Rx.SlotNumber).ToArray<short>();
			}
			// Any other SignalFlows value yields null rather than an empty array.
			return null;
		}
    }
}
