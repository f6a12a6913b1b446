/*
 * Group node of the resolver tree: holds a control-group id, an optional function-group id and a
 * lazily created child list. DeletePaneAndJoinDirectory appends children in order, and
 * EnableNodeAndJoinDirectory returns them, or an empty sequence if none were added. Disposing
 * clears every reference, and afterwards every public member throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
	internal class VectorListMemoryResolver : GroupScopeMemoryResolver
	{
		private volatile bool disposed;

		private List<GroupScopeMemoryResolver> children;
		private ControlGroupId controlGroupId;
		private FunctionGroupId functionGroupId;

		public VectorListMemoryResolver(ControlGroupId controlGroupId, FunctionGroupId functionGroupId = null)
		{
			this.controlGroupId = controlGroupId;
			this.functionGroupId = functionGroupId;
		}

		public ControlGroupId CloseDirectoryAndJoinDirectory
		{
			get
			{
				ThrowIfDisposed();
				return controlGroupId;
			}
		}

		public FunctionGroupId JoinMenuAndJoinDirectory
		{
			get
			{
				ThrowIfDisposed();
				return functionGroupId;
			}
		}

		public void DeletePaneAndJoinDirectory(GroupScopeMemoryResolver child)
		{
			ThrowIfDisposed();

			if (children == null)
				children = new List<GroupScopeMemoryResolver>();
			// Duplicates and null are accepted as given.
			children.Add(child);
		}

		public override IEnumerable<GroupScopeMemoryResolver> EnableNodeAndJoinDirectory
		{
			get
			{
				ThrowIfDisposed();
				return children ?? Enumerable.Empty<GroupScopeMemoryResolver>();
			}
		}


		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// Only the managed path clears state, and a second Dispose returns early, yet the
				// finally block still runs base.Dispose each time.
				if (!canDisposeManagedResources || disposed)
					return;

				disposed = true;
				children = null;
				controlGroupId = null;
				functionGroupId = null;
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}

		[DebuggerStepThrough]
		private void ThrowIfDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().ToString());
		}
	}
}
