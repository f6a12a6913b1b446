/*
 * Specialises the connection-watching base client for duplex services. The base class decides when
 * to connect and then calls CreateClient, which builds a duplex client carrying the stored
 * callback handler and the current behaviour replacer. Client hands out the live proxy under the
 * same object lock that the base class takes while connecting or dropping.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel.Channels;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkConnectedClientManagerLib
{
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance"), SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification="It would be good to reduce the number of parameters on a generic type. Maybe look at this later."), SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    public class ConnectedDuplexManagedClient<T, TCallback> : ConnectedManagedClient where T : class, IKeepAlive where TCallback : class
    {
        #region Fields

        /// <summary>
        /// Kept for the life of this object and given to every duplex client that is built on a
        /// reconnect.
        /// </summary>
        private readonly TCallback m_callbackHander;

        #endregion

        #region Ctors

        public ConnectedDuplexManagedClient(TCallback callbackHandler, NetworkComponentType connectToComponent, string serviceType, bool authenticate, params Binding[] bindings)
            : base(connectToComponent, serviceType, authenticate, bindings)
        {
            m_callbackHander = callbackHandler;
        }

        #endregion

        #region Public Properties

        public T Client
        {
            get
            {
                lock (this)
                {
                    // Counted only for the Show diagnostic output.
                    ++m_clientCount;
                    // This throws when no client exists, because m_managedClient is then null, so
                    // callers should check Connected() under this same lock first, as the service
                    // accessor does.
                    return ((DuplexManagedClient<T, TCallback>)m_managedClient).Client;
                }
            }
        }

        /// <summary>
        /// Read at each CreateClient call, so a change takes effect only at the next reconnect.
        /// </summary>
        public OperationBehaviorReplacer BehaviorReplacer { get; set; }

        #endregion

        #region ConnectedManagedClient Implemetation

        protected override ManagedClient CreateClient(Uri address, System.Collections.Generic.IEnumerable<Binding> bindings)
        {
            return new DuplexManagedClient<T, TCallback>(m_callbackHander, address, BehaviorReplacer, bindings.ToArray());
        }

        #endregion
    }
}
