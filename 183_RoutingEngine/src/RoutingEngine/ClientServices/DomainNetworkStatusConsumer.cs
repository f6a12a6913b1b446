using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Consumer of <see cref="NetworkStatusEventArgs&lt;Address&gt;"/>.
    /// </summary>
    internal sealed class DomainNetworkStatusConsumer : QueryStateActionConsumer
    {
        public DomainNetworkStatusConsumer()
        { }


        public override bool CanConsume(Type actionType)
        {
            return actionType == typeof(NetworkStatusEventArgs<Address>);
        }
        public override bool RefreshesSession => true;
        /// <summary>
        /// Consumes actions of type <see cref="NetworkStatusEventArgs&lt;Address&gt;"/>.
        /// </summary>
        /// <param name="actions">The actions to consume.</param>
        /// <param name="session">The <see cref="ComponentResolverDirectoryManager"/> that will consume the actions.</param>
        public override bool Consume(IEnumerable<Object> actions, ComponentResolverDirectoryManager session)
        {
            List<NetworkStatusEventArgs<Address>> collection = new List<NetworkStatusEventArgs<Address>>();

            foreach (object action in actions)
            {
                if (action is NetworkStatusEventArgs<Address> domainAction)
                {
                    collection.Add(domainAction);
                }
            }

            session.JoinAssemblyAndReplaceDomain(collection);

            return false;
        }



    }
}
