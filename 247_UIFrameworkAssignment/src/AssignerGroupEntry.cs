/*
 * Group node of the assigner tree, holding a control group id, an optional function group id and
 * child entries in insertion order. Dispose clears the ids and children, and from then on the id
 * properties, AddChild and Children throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal class AssignerGroupEntry : AssignerEntry
    {
        private volatile bool disposed;
        /// <summary>
        /// Stays null until the first AddChild, so a group with no children allocates no list.
        /// </summary>
        private List<AssignerEntry> children;
        private ControlGroupId controlGroupId;
        private FunctionGroupId functionGroupId;

        public AssignerGroupEntry(ControlGroupId controlGroup, FunctionGroupId functionGroup = null)
		{
            controlGroupId = controlGroup;
            functionGroupId = functionGroup;
        }

        public ControlGroupId ControlGroupId
        {
			get
			{
				ThrowIfDisposed();
				return controlGroupId;
			}
		}

		public FunctionGroupId FunctionGroupId
		{
			get
			{
				ThrowIfDisposed();
				return functionGroupId;
			}
		}

		public void AddChild(AssignerEntry entry)
		{
			ThrowIfDisposed();
			if (children == null)
				children = new List<AssignerEntry>();
			// Duplicates are not checked; the same entry added twice appears twice in Children.
			children.Add(entry);
		}

		public override IEnumerable<AssignerEntry> Children
		{
			get
			{
				ThrowIfDisposed();
				// Returns the live list, so children added later show up in an earlier result.
				return children ?? Enumerable.Empty<AssignerEntry>();
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Cleanup runs once and only for explicit disposal, while base.Dispose still runs
				// in the finally on every call.
				if (!disposing || disposed) return;
				disposed = true;
				children = null;
                controlGroupId = null;
                functionGroupId = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough]
		private void ThrowIfDisposed()
		{
			if (disposed) throw new ObjectDisposedException(GetType().ToString());
		}
	}
}
