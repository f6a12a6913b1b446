/*
 * Provides a disposable base class that writes trace events through a replaceable tracing context,
 * plus an event-args type that carries TX operation arguments. Disposing clears the context, after
 * which tracing does nothing and the prefix reads DISPOSED.
 */
namespace PRIRORA.WelveZo.Device
{

    internal abstract class TraceableComponent : System.IDisposable
    {
        private ITracingContext tracingContext;

        protected TraceableComponent()
        {
        }

        protected internal ITracingContext TracingContext
        {
            get => tracingContext;
            internal set => tracingContext = value;
        }

        protected string TracePrefix
        {
            get
            {
                // The property is read once into a local so that the null check and the later use
                // see the same context.
                var tracingContext = TracingContext;
                if (tracingContext == null)
                    return "DISPOSED";

                return tracingContext.Context;
            }
        }

        protected void TraceEvent(System.Diagnostics.TraceEventType eventType, string format, params object[] args)
        {
            var tracingContext = TracingContext;

            if (tracingContext == null) return;

            var traceSource = tracingContext.TraceSource;
            if (traceSource == null) return;

            // Braces in the prefix are doubled so they print literally instead of acting as format
            // placeholders; e.g. the prefix "dev{1}" becomes "dev{{1}}" before the format is
            // applied with args.
            traceSource.TraceEvent(eventType, 0, TracePrefix.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
        }

        #region Implementation of IDisposable
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                TracingContext = null;
            }
        }
        #endregion
    }

    internal sealed class TxArgumentsEventArgs : System.EventArgs
    {
        private readonly PRIRORA.WelveZo.Implementation.Operations.Arguments arguments;
        public TxArgumentsEventArgs(PRIRORA.WelveZo.Implementation.Operations.Arguments arguments)
        {
            this.arguments = arguments;
        }

        public PRIRORA.WelveZo.Implementation.Operations.Arguments Arguments => arguments;
    }
}
