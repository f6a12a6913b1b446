using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Handles the domain events that carry no payload. Any such batch triggers a full session
    /// refresh.
    /// </summary>
    internal sealed class RefreshEventConsumer : QueryStateActionConsumer
    {

        public RefreshEventConsumer()
        { }


        public override bool RefreshesSession => true;

        public override bool CanConsume(Type actionType)
        {
            return actionType == typeof(RefreshEventType);
        }
        /// <summary>
        /// Consumes actions of type <see cref="RefreshEventConsumer.RefreshEventType"/>.
        /// </summary>
        /// <param name="actions">The actions to consume.</param>
        /// <param name="session">The <see cref="ComponentResolverDirectoryManager"/> that is to consume the actions</param>
        public override bool Consume(IEnumerable<Object> actions, ComponentResolverDirectoryManager session)
        {
            session.ToggleDeviceAndReplaceDomain();
            // Returns true so that later refreshing consumers in the same batch are skipped.
            return true;
        }

        /// <summary>
        /// These values are flags, so they are powers of two and stay distinct when combined.
        /// </summary>
        [Flags]
        public enum RefreshEventType
        {
            None = 0,
            DomainRegistered = 0x01,
            DomainUnregistered = 0x02,
            DomainLayersChanged = 0x04,
            DomainGroupChanged = 0x08,


        }


    }
}
