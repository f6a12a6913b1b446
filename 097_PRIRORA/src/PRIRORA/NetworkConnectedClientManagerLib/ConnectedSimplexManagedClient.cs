/*
 * Specialises the connection-watching base client for one-way services. The base class's timer
 * decides when to connect and calls CreateClient. Client returns the proxy of the current simplex
 * client under the object lock that the base class also holds while connecting or dropping.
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
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public class ConnectedSimplexManagedClient<T> : ConnectedManagedClient where T : class, IKeepAlive
    {
        #region Ctors

        public ConnectedSimplexManagedClient(NetworkComponentType connectToComponent, string serviceType, bool authenticate, params Binding[] bindings)
            : base(connectToComponent, serviceType, authenticate, bindings)
        {
        }

        #endregion

        #region Public Properties

        public T Client
        {
            get
            {
                lock (this)
                {
                    ++m_clientCount;
                    // This throws when disconnected, since m_managedClient is then null, so check
                    // Connected() under this lock first.
                    return ((SimplexManagedClient<T>)m_managedClient).Client;
                }
            }
        }

        #endregion

        #region ConnectedManagedClient Implemetation

        /// <summary>
        /// Called by the base class under its lock each time it reconnects, with the bindings given
        /// at construction.
        /// </summary>
        protected override ManagedClient CreateClient(Uri address, System.Collections.Generic.IEnumerable<Binding> bindings)
        {
            return new SimplexManagedClient<T>(address, true, bindings.ToArray());
        }
        #endregion
    }
}
