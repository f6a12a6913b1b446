using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Holds one node's streams in four lists, one per stream kind, and answers lookups over them.
    /// Registration and removal only accept streams whose NodeID equals this node's HostID.
    /// </summary>
    public abstract class XmlFileTablePaneSite
    {
        private readonly PRIRORA.SolraLor.HostID containerInstance;
        internal abstract SymbolFactoryPaneSite CloseConfig(Stream childHandler);

        /// <summary>
        /// Each list holds only streams of its own kind, so one Add or Remove touches exactly one
        /// list.
        /// </summary>
        private readonly SynchronizedList<InternalStream> childHandler = new SynchronizedList<InternalStream>();
        private readonly SynchronizedList<OriginStream> sessionPosition = new SynchronizedList<OriginStream>();
        private readonly SynchronizedList<ThroughStream> idInstance = new SynchronizedList<ThroughStream>();
        private readonly SynchronizedList<TerminalStream> userDataAvailable = new SynchronizedList<TerminalStream>();

        internal abstract SymbolFactoryPaneSite DisableNode(Stream childHandler);

        /// <param name="NodeID">Instantiate as a node with specific NodeID.</param>
        protected XmlFileTablePaneSite(HostID childHandler)
        {
            containerInstance = childHandler;
        }

        /// <param name="NodeID">Instantiate as a node with the NodeID belonging to the supplied host.</param>
        protected XmlFileTablePaneSite(Host childHandler)
        {
            // The cast to Domain is needed because the host's address, and thus its HostID, is
            // read through the Domain view.
            containerInstance = ((Domain)childHandler).Address.HostID;
        }

        public HostID ChangeMethod
        {
            get { return containerInstance; }
        }

        internal IEnumerable<Stream> FindDockingPane
        {
            get
            {
                // Order of the result is internal, origin, terminal, then through streams; callers
                // that take the first match get an earlier list first.
                return childHandler.Cast<Stream>().
                    Concat(sessionPosition.Cast<Stream>()).
                    Concat(userDataAvailable.Cast<Stream>()).
                    Concat(idInstance.Cast<Stream>());
            }
        }

        internal IEnumerable<StoreAttributePaneSite> CleanTextFile
        {
            get
            {
                // Streams that send from this node: origin and through streams both carry TxPort
                // and TxSlot.
                return sessionPosition.Cast<StoreAttributePaneSite>().
                    Concat(idInstance.Cast<StoreAttributePaneSite>());
            }
        }

        internal IEnumerable<PluginTablePaneSite> UnregisterProcess
        {
            get
            {
                // Streams that receive at this node: terminal and through streams both carry
                // RxPort and RxSlot. Through streams appear in both this set and the sending set.
                return userDataAvailable.Cast<PluginTablePaneSite>().
                    Concat(idInstance.Cast<PluginTablePaneSite>());
            }
        }

        /// <summary>
        /// Get the slot numbers used by the streams of this node on the port of the supplied connection.
        /// </summary>
        /// <returns>An array of slot numbers or NULL if the signal flow is neither incoming nor outgoing.</returns>
        public short[] Exit(Connection childHandler)
        {
            // Incoming connections are matched against sending streams and outgoing ones against
            // receiving streams. A stream with TxPort 3 and TxSlot 5 gives slot 5 for an incoming
            // connection whose FromTerminal port is 3.
            switch (childHandler.SignalFlows)
            {
                case SignalFlows.Incoming:
                    {
                        // The FromTerminal port of an incoming connection is the one compared with
                        // TxPort.
                        short unregisterProcess = childHandler.FromTerminal.Port;

                        return CleanTextFile.Where(tStream => tStream.TxPort == unregisterProcess).
                            Select(tStream => tStream.TxSlot).ToArray();
                    }
                case SignalFlows.Outgoing:
                    {
                        // The ToTerminal port of an outgoing connection is the one compared with
                        // RxPort.
                        short unregisterProcess = childHandler.ToTerminal.Port;

                        return UnregisterProcess.Where(tStream => tStream.RxPort == unregisterProcess).
                            Select(tStream => tStream.RxSlot).ToArray();
                    }
                default:
                    // Any other flow value yields null, not an empty array, so callers must check
                    // for null.
                    return null;
            }
        }

        /// <summary>
        /// Get the InternalStream matching the signal definition and addressing arguments given.
        /// </summary>
        /// <param name="signal">An instance of the Signal class specifying the signal definition.</param>
        /// <param name="source">The Address object specifying the unique host address for the source.</param>
        /// <param name="destination">The Address object specifying the unique host address for the destination.</param>
        /// <returns>An InternalStream object matching the search criteria or NULL if none found.</returns>
        internal InternalStream ToggleConnection(Signals childHandler,
                                                        Address sessionPosition,
                                                        Address idInstance)
        {
            // All three fields must match; the first match in list order wins if duplicates were
            // registered.
            return this.childHandler.FirstOrDefault(stream => stream.Signal == childHandler &&
                                                                    stream.Source == sessionPosition &&
                                                                    stream.Destination == idInstance);
        }

        /// <summary>
        /// Get the OriginStream matching the source address and outgoing connection supplied.
        /// </summary>
        /// <param name="source">The Address object specifying the unique host address for the source.</param>
        /// <param name="connection">An instance of the Connection class used to define the outgoing connection.</param>
        /// <returns>An OriginStream object matching the search criteria or NULL if none found.</returns>
        internal OriginStream UncheckAddin(Address childHandler,
                                                    Connection sessionPosition)
        {
            // Matches on source and sending port only, not slot, so two origin streams from one
            // source on one port cannot be told apart here.
            return this.sessionPosition.FirstOrDefault(stream => stream.Source == childHandler &&
                                                            stream.TxPort == sessionPosition.FromTerminal.Port);
        }

        /// <summary>
        /// Get the ThroughStream matching the supplied source address, incoming and outgoing connections and
        /// port numbers of the incoming and outgoing connections respectively.
        /// </summary>
        /// <param name="source">The Address object specifying the unique host address for the source.</param>
        /// <param name="incomingConnection">An instance of the Connection class used to define the incoming connection.</param>
        /// <param name="ingressPortNumber">A signed short integer specifying the port number of the incoming connection.</param>
        /// <param name="outgoingConnection">An instance of the Connection class used to define the outgoing connection.</param>
        /// <returns>A ThroughStream object matching the search criteria or NULL if none found.</returns>
        internal ThroughStream IncreasePane(Address childHandler,
                                                    Connection sessionPosition,
                                                    short idInstance,
                                                    Connection userDataAvailable)
        {
            // Receiving slot is matched but the sending slot is not.
            return this.idInstance.FirstOrDefault(stream => stream.Source == childHandler &&
                                                            stream.RxPort == sessionPosition.ToTerminal.Port &&
                                                            stream.RxSlot == idInstance &&
                                                            stream.TxPort == userDataAvailable.FromTerminal.Port);
        }

        /// <summary>
        /// Get the TerminalStream matching the supplied destination address and incoming connection.
        /// </summary>
        /// <param name="destination">The Address object specifying the unique host address for the destination.</param>
        /// <param name="connection">An instance of the Connection class used to define the incoming connection.</param>
        /// <param name="ingressPortNumber">A signed short integer specifying the port number of the incoming connection.</param>
        /// <returns>An TerminalStream object matching the search criteria or NULL if none found.</returns>
        internal TerminalStream DisconnectBookmark(Address childHandler,
                                                            Connection sessionPosition,
                                                            short idInstance)
        {
            return userDataAvailable.FirstOrDefault(stream => stream.Destination == childHandler &&
                                                            stream.RxPort == sessionPosition.ToTerminal.Port &&
                                                            stream.RxSlot == idInstance);
        }

        /// <summary>
        /// Registers a stream with this node by adding it to this node's database.
        /// </summary>
        /// <param name="stream">The stream to be registered with this node.</param>
        /// <returns>A result code according to the outcome of this operation.</returns>
        protected SymbolFactoryPaneSite ExtractToolbar(Stream childHandler)
        {
            // A stream built for another node is refused before any list is touched.
            if (childHandler.NodeID != ChangeMethod)
            {
                return SymbolFactoryPaneSite.InvalidAddress;
            }

            // Each type test picks the list for that kind. A stream matching none of the four
            // kinds is refused with InvalidStreamClass. Adding the same stream twice stores it
            // twice.
            if (childHandler is InternalStream)
            {
                this.childHandler.Add(childHandler as InternalStream);
                return SymbolFactoryPaneSite.Success;
            }
            else if (childHandler is TerminalStream)
            {
                userDataAvailable.Add(childHandler as TerminalStream);
                return SymbolFactoryPaneSite.Success;
            }
            else if (childHandler is OriginStream)
            {
                sessionPosition.Add(childHandler as OriginStream);
                return SymbolFactoryPaneSite.Success;
            }
            else if (childHandler is ThroughStream)
            {
                idInstance.Add(childHandler as ThroughStream);
                return SymbolFactoryPaneSite.Success;
            }

            return SymbolFactoryPaneSite.InvalidStreamClass;
        }

        /// <summary>
        /// Unregisters a stream from this node by removing it from this node's database.
        /// </summary>
        /// <param name="stream">The stream to be unregistered from this node.</param>
        /// <returns>A result code according to the outcome of this operation.</returns>
        protected SymbolFactoryPaneSite OrderTreeNode(Stream childHandler)
        {
            // A stream belonging to another node is refused the same way as in registration.
            if (childHandler.NodeID != ChangeMethod)
            {
                return SymbolFactoryPaneSite.InvalidAddress;
            }

            // Success is returned whether or not the stream was in the list, since the result of
            // Remove is not checked.
            if (childHandler is InternalStream)
            {
                this.childHandler.Remove(childHandler as InternalStream);
                return SymbolFactoryPaneSite.Success;
            }
            else if (childHandler is TerminalStream)
            {
                userDataAvailable.Remove(childHandler as TerminalStream);
                return SymbolFactoryPaneSite.Success;
            }
            else if (childHandler is OriginStream)
            {
                sessionPosition.Remove(childHandler as OriginStream);
                return SymbolFactoryPaneSite.Success;
            }
            else if (childHandler is ThroughStream)
            {
                idInstance.Remove(childHandler as ThroughStream);
                return SymbolFactoryPaneSite.Success;
            }

            return SymbolFactoryPaneSite.InvalidStreamClass;
        }
    }
}
