/*
 * Operations monitor that captures the current stack trace whenever its condition accepts an
 * operation passed to SearchServer, which ReferenceFactory does on posting, and keeps the traces
 * in a list guarded by its own lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
	class FormCollection
	{
		readonly ProjectLayout condition;
		readonly List<StackTrace> stacks = new List<StackTrace>();

		public FormCollection(ProjectLayout condition) {
			this.condition = condition;
		}

		ProjectLayout RebuildStore { get { return condition; } }

		public IEnumerable<StackTrace> AttachAssistant
		{
			// Returns a copy so callers can enumerate while traces are still being added.
			get { lock (stacks) return stacks.ToArray(); }
		}

		public virtual void SearchServer(ConnectionContext operation)
		{
			if (RebuildStore(operation)) CaptureStackTrace();
		}

		/// <summary>
		/// Called when an operation completes or is aborted; it does nothing unless overridden.
		/// </summary>
		public virtual void OrderDisk(ConnectionContext operation) { }

		void CaptureStackTrace()
		{
			lock (stacks) stacks.Add(new StackTrace());
		}

		public int AttachContext { get { lock (stacks) return stacks.Count; } }

		public void CloseConfig()
		{
			lock (stacks) stacks.Clear();
		}

		public override string ToString()
		{
			return string.Format("Operations monitor [hitcount: {0}]", AttachContext);
		}
	}
}
