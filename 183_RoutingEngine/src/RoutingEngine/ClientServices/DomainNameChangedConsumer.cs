using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Consumer of <see cref="NameChangedEventArgs&lt;Address&gt;"/>.
    /// </summary>
    internal sealed class DomainNameChangedConsumer : QueryStateActionConsumer
    {
        public DomainNameChangedConsumer()
        { }

        public override bool RefreshesSession => true;

        public override bool CanConsume(Type actionType)
        {
            return actionType == typeof(NameChangedEventArgs<Address>);
        }
        /// <summary>
        /// Consumes actions of type <see cref="NameChangedEventArgs&lt;Address&gt;"/>.
        /// </summary>
        /// <param name="actions">The actions to consume.</param>
        /// <param name="session">The <see cref="ComponentResolverDirectoryManager"/> that will consume the actions.</param>
        public override bool Consume(IEnumerable<Object> actions, ComponentResolverDirectoryManager session)
        {
            List<NameChangedEventArgs<Address>> collection = new List<NameChangedEventArgs<Address>>();

            foreach (object action in actions)
            {
                if (action is NameChangedEventArgs<Address> domainAction)
                {
                    collection.Add(domainAction);
                }
            }

            session.DeployDatabaseAndReplaceDomain(collection);

            return false;
        }
    }
}
