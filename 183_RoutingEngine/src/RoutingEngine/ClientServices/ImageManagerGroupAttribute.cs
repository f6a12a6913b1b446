/*
 * Handles refresh events for a query session: AttachConnection accepts only RefreshEventType, and
 * DeployControl calls FindTreeNodeAndAttachConnection on the session whatever the events contain,
 * then returns true.
 */
using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    internal sealed class ImageManagerGroupAttribute : SymbolSettingsGroupAttribute
    {
        public ImageManagerGroupAttribute()
        {
        }

        /// <summary>
        /// Bit flags that can be combined; for example, DomainRegistered | DomainGroupChanged is
        /// 0x09.
        /// </summary>
        [Flags]
        public enum RefreshEventType
        {
            None = 0,
            DomainRegistered = 0x01,
            DomainUnregistered = 0x02,
            DomainLayersChanged = 0x04,
            DomainGroupChanged = 0x08
        }

        public override bool ClearServer => true;

        public override bool AttachConnection(Type eventType)
        {
            return eventType == typeof(RefreshEventType);
        }

        public override bool DeployControl(IEnumerable<object> events, QuerySession session)
        {
            session.FindTreeNodeAndAttachConnection();
            return true;
        }
    }
}
