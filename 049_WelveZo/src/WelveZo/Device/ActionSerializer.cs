/*
 * Base for disposable device helpers that share a named tracing context: subclasses log through
 * OpenIcon and override FreeVector, calling the base last in a finally block so the context is
 * cleared after their own cleanup.
 */
using System;
using System.Diagnostics;
using PRIRORA.WelveZo.Device;
namespace PRIRORA.WelveZo.Device
{
	internal abstract class ActionSerializer : IDisposable
	{
		private ToolbarCollection tracingContext;

		protected ActionSerializer()
		{
		}

		protected internal ToolbarCollection TracingContext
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

		protected string PublishDialog
		{
			get
			{
				ToolbarCollection context = TracingContext;
				if (context == null)
				{
					return "DISPOSED";
				}
				return context.Name;
			}
		}

		protected void OpenIcon(TraceEventType eventType, string format, params object[] args)
		{
			ToolbarCollection context = TracingContext;
			if (context == null)
			{
				return;
			}
			TraceSource traceSource = context.TraceSource;
			if (traceSource == null)
			{
				return;
			}
			// Braces in the name are doubled so TraceEvent does not read them as format
			// placeholders; only the format argument is expanded.
			traceSource.TraceEvent(eventType, 0, PublishDialog.Replace("{", "{{").Replace("}", "}}") + " " + format, args);
		}

		public void Dispose()
		{
			FreeVector(true);
		}

		protected virtual void FreeVector(bool disposing)
		{
			if (disposing)
			{
				TracingContext = null;
			}
		}
	}

}
