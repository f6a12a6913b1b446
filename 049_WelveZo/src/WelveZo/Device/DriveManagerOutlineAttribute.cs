/*
 * Base for objects that write trace events through a per-object tracing context and prefix each
 * message with the context's path text. Dispose calls the virtual CleanOutline(true). The
 * overrides shown release their own fields and call the base in a finally block, so the context is
 * cleared even if their own cleanup throws. Once the context is null, tracing does nothing and
 * SearchPath reports DISPOSED.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Wraps a <see cref="TraceSource"/> object to make it easy to have per object trace of a particular
    /// implementation.
    /// </summary>
    internal abstract class DriveManagerOutlineAttribute : IDisposable
    {
        #region Fields

        private PathStreamOutlineAttribute tracingContext;

        #endregion

        #region Constructors and Destructors

        protected DriveManagerOutlineAttribute()
        {
        }

        #endregion

        #region Properties

        protected internal PathStreamOutlineAttribute TracingContext
        {
            get
            {
                return tracingContext;
            }

            internal set
            {
                tracingContext = value;
            }
        }

        protected string SearchPath
        {
            get
            {
                PathStreamOutlineAttribute context = TracingContext;

                if (context == null)
                {
                    return "DISPOSED";
                }

                return context.FindPane;
            }
        }

        #endregion

        #region Methods

        protected void DetachCondition(System.Diagnostics.TraceEventType eventType, string format, params object[] args)
        {
            // The context is read into a local once, so a dispose that runs between the null check
            // and its use cannot null it underneath this call.
            PathStreamOutlineAttribute context = TracingContext;
            if (context == null)
            {
                return;
            }

            TraceSource traceSource = context.JoinXmlFile;

            if (traceSource == null)
            {
                return;
            }

            // Braces in the path are doubled so that formatting treats them as literal text. For
            // example, a path a{1} becomes a{{1}}, and only the caller's placeholders receive
            // args.
            traceSource.TraceEvent(eventType, 0, SearchPath.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
        }

        public void Dispose()
        {
            CleanOutline(true);
        }

        protected virtual void CleanOutline(bool disposing)
        {
            if (disposing)
            {
                TracingContext = null;
            }
        }

        #endregion
    }
}
