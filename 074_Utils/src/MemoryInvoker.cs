/*
 * Shared base for the file rotators. It keeps the last path touched in FilePath and an optional
 * TraceSource.
 */
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
	public abstract class MemoryInvoker : TextFileHelper
	{
		private string rootUri;

		private TraceSource syncObjectCache;

		protected MemoryInvoker()
		{
		}

		/// <summary>
		/// Gets or sets the path of the most recent file to be written or read.
		/// </summary>
		public string FilePath { get => this.rootUri; protected set => this.rootUri = value; }

		public TraceSource TraceSource { get => this.syncObjectCache; set => this.syncObjectCache = value; }

		protected void SelectPartition(TraceEventType traceEventType, string format, params object[] args)
		{
			// The TraceSource is read once into a local; when none is set, messages are dropped
			// silently.
			TraceSource traceSource = this.TraceSource;
			if (traceSource != null)
			{
				traceSource.TraceEvent(traceEventType, 0, format, args);
			}
		}

		protected override void DeployBuilder(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Only the reference is cleared; the TraceSource itself is not closed here.
					this.TraceSource = null;
				}
			}
			finally
			{
				base.DeployBuilder(disposing);
			}
		}
	}
}
