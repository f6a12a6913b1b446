using System;
using System.Collections;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.NetEntities.Specific;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib.Strings;

namespace PRIRORA.RoutingEngine.ClientServices
{
    /// <summary>
    /// The quering processor for domain refresh events.
    /// </summary>
    sealed class ActivatorEditorDatabaseEditor : OutlineDesignerDatabaseEditor
    {
        /// <summary>
        /// Flags, describing querying <see cref="Domain"/>
        /// </summary>
        [Flags]
        public enum RefreshEventType
        {
            /// <summary>
            /// None flag.
            /// </summary>
            None = 0x0,

            /// <summary>
            /// Domain registered flag.
            /// </summary>
            DomainRegistered = 0x1,

            /// <summary>
            /// Domain unregistered flag.
            /// </summary>
            DomainUnregistered = 0x2,

            /// <summary>
            /// Domain layers has been changed.
            /// </summary>
            DomainLayersChanged = 0x4,

            /// <summary>
            /// A <see cref="DomainGroup"/> has been changed.
            /// </summary>
            DomainGroupChanged = 0x8
        }

        /// <inheritdoc />
        public override bool RegisterTreeNode { get { return true; } }

        /// <inheritdoc />
        public override bool ExtractControl(Type type)
        {
            // This processor accepts only refresh event flags; other item types go to other
            // processors.
            return type == typeof(RefreshEventType);
        }

        /// <inheritdoc />
        public override bool EnableQueue(IEnumerable<object> collection, QuerySession session)
        {
            // The collection contents are ignored: any refresh event, whatever its flags, triggers
            // the same session call.
            session.FindTreeNodeAndExtractControl();
            // Returns true, unlike the route processors, which return false after handing on their
            // routes.
            return true;
        }
    }
}
