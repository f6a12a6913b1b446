/*
 * Base for objects that write trace events through an assigned tracing context, prefixing each
 * message with the context's name. Events are dropped silently while no context or no trace source
 * is set. Disposal clears the context, after which the trace name reads "DISPOSED".
 */
using System;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    internal abstract class TracingObject
        : IDisposable
    {
        private TextFileTableDirectoryManager tracingContext;
        protected TracingObject ( )
        {
        }
        protected internal TextFileTableDirectoryManager TracingContext
        {
            get
            {
                return tracingContext; }
            // Internal setter, so the context is assigned after construction from inside the
            // assembly; until then every trace call does nothing.
            internal set
            {
                tracingContext = value; }
        }
        protected string TraceName
        {
            get
            {
                // A local copy makes the null check and the Name read use the same reference.
                TextFileTableDirectoryManager context = TracingContext;
                if (context == null)
                    return
                        "DISPOSED";
                return
                    context.Name;
            }
        }
        protected void TraceEvent ( TraceEventType eventType , string format , params object [ ] args )
        {
            TextFileTableDirectoryManager context = TracingContext;
            if (context == null)
                return;
            TraceSource traceSource = context.TraceSource;
            if (traceSource == null)
                return;
            // The event id is always 0. The name is joined to the format, so "{0} items" from
            // context "Tx" becomes "Tx {0} items" before the arguments fill in.
            traceSource.TraceEvent (
                eventType , 0 , TraceName + " " + format , args
            );
        }
        public void Dispose ( )
        {
            Dispose ( true );
        }
        /// <summary>
        /// Overrides in this document call this from a finally block, so the context is cleared
        /// even if their own cleanup throws.
        /// </summary>
        protected virtual void Dispose ( bool disposing )
        {
            if (disposing)
               {
                TracingContext = null;
            }
        } } }
