using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices {
    internal abstract class OutlineEditorBuilderType : DriveSetBuilderType {
        /// <summary>
        /// No trace source is passed, and the batch handling is overridden to do nothing, so
        /// subclasses take part in the handler set without reacting to updates.
        /// </summary>
        protected OutlineEditorBuilderType() : base( null ) {
        }

        /// <summary>
        /// Left empty on purpose so the base filtering and dispatch never run for this type.
        /// </summary>
        public override void UnregisterQueueAndClearCommand( IEnumerable<Object> updates, QuerySession session ) {
            // NOTE: do not defer to the base type's handling.
        }
    }

    internal abstract class DriveEditorBuilderType<T> : ReferenceConverterBuilderType<T> {
        protected DriveEditorBuilderType() : base( null ) {
        }

        /// <summary>
        /// Typed updates routed here are ignored; overriding this empty body is the only way a
        /// subclass sees them.
        /// </summary>
        protected override void FormatConnectionAndClearCommand( T[] updates, QuerySession session ) {
            // NOTE: do not defer to the base type's handling.
        }
    }
}
