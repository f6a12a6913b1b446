using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Defines the base implementation of a QueryStateActionConsumer.
    /// </summary>
    internal abstract class QueryStateActionConsumer
    {
        /// <summary>
        /// When overriden in a derived class, gets the <see cref="System.Type"/> of QueryStateAction the instance can consume.
        /// </summary>
        /// <param name="actionType">The type to validate.</param>
        /// <returns>True if the type is consumable, otherwise false.</returns>
        public abstract bool CanConsume(Type actionType);

        /// <summary>
        /// Gets a value indicating whether the instance updated the <see cref="ComponentResolverDirectoryManager"/>.
        /// </summary>
        /// <remarks>
        /// Consumers can return false and thus not matter the order in which they are added to the <see cref="QuerySessionMaintainer"/>, or they may wait for the QuerySessionMaintainer to notify the query that is has been updated due to another QueryStateAction being consumed that causes the QuerySessionMaintainer to refresh the session.  If a query is executing, refreshing a session will trigger the query to cancel itself.
        /// </remarks>
        public abstract bool RefreshesSession { get; }

        /// <summary>
        /// When overriden in a derived class, consumes a sequence of QueryStateActions of the type validated by the <see cref="CanConsume"/> method.
        /// </summary>
        /// <param name="actions">The sequence to consume.</param>
        /// <param name="session">The <see cref="ComponentResolverDirectoryManager"/> that will use the items of the sequence as it sees fit.</param>
        /// <returns>True if the instance modified the <see cref="ComponentResolverDirectoryManager"/>, otherwise false.</returns>
        public abstract bool Consume(IEnumerable<Object> actions, ComponentResolverDirectoryManager session);

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryStateActionConsumer"/> class.
        /// </summary>
        protected QueryStateActionConsumer()
        { }
    }
}
