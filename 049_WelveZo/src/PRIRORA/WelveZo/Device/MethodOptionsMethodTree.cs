/*
 * Base class for these device helpers that holds an optional tracing context and writes trace
 * events through its TraceSource, prefixing each message with the context name. Dispose calls the
 * virtual ReducePackage with true; subclasses override it to release their own state and then call
 * the base, which drops the context.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
	/// Proxy class for access to device property support callbacks.
	/// </summary>
    internal abstract class MethodOptionsMethodTree : IDisposable
    {
	    #region Constructors

	    protected MethodOptionsMethodTree()
	    {
	    }

		#endregion

		#region Interface

	    protected internal DirectoryLayoutMethodTree TracingContext { get; internal set; }

	    #endregion

		#region Implementation

		/// <summary>
		/// Indirect access to the TracingContext Name.
		/// </summary>
		protected string GenerateControl
	    {
			get
		    {
				var tracingContext = this.TracingContext;

				return tracingContext == null ? "DISPOSED" : tracingContext.Name;
			}
		}

	    protected void ShowEmulator(TraceEventType outputCollection, string childWrapper, params object[] previousLine)
	    {
		    var tracingContext = this.TracingContext;
		    // With no context or no trace source, the call silently does nothing, which is the
		    // case after disposal.
		    if (tracingContext == null) { return; }

		    var traceSource = tracingContext.TraceSource;
		    if (traceSource == null) { return; }

		    // Braces in the name are doubled so they are not read as format placeholders; only the
		    // message after the name is formatted with the arguments.
		    traceSource.TraceEvent(outputCollection, 0, this.GenerateControl.Replace("{", "{{").Replace("}", "}}") + " " + childWrapper, previousLine);
	    }

		#endregion

		#region IDisposable

		public void Dispose()
        {
            this.ReducePackage(true);
        }

        protected virtual void ReducePackage(bool outputCollection)
        {
            if (!outputCollection) return;
            
            this.TracingContext = null;
        }

        #endregion
    }
}
