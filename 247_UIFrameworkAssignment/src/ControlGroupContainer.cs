/*
 * Holds a group node of the control tree: a control group id, an optional function group id and
 * child containers kept in the order they were added. Once Dispose has run, every public member
 * throws ObjectDisposedException. Disposal drops the children and ids without disposing the
 * children themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using PRIRORA.UtilsLib;

namespace UIFramework.Assignment
{
	internal class ControlGroupContainer : ControlContainer
	{
		private volatile bool disposed;
		private List<ControlContainer> children;
		private PRIRORA.NetworkTypes.ControlGroupId controlGroupId;
		private PRIRORA.NetworkTypes.FunctionGroupId functionGroupId;

		public ControlGroupContainer(PRIRORA.NetworkTypes.ControlGroupId controlGroupId, PRIRORA.NetworkTypes.FunctionGroupId functionGroupId = null)
		{
			this.controlGroupId = controlGroupId;
			this.functionGroupId = functionGroupId;
		}

		public PRIRORA.NetworkTypes.ControlGroupId ControlGroupId
		{
			get { ThrowIfDisposed(); return controlGroupId; }
		}

		public PRIRORA.NetworkTypes.FunctionGroupId FunctionGroupId
		{
			get { ThrowIfDisposed(); return functionGroupId; }
		}

		public void Add(ControlContainer child)
		{
			ThrowIfDisposed();

			// The list is created on the first Add, so a group that never gets a child returns an
			// empty sequence from Children.
			if (children == null)
			{
				children = new List<ControlContainer>();
			}

			children.Add(child);
		}

		public override IEnumerable<ControlContainer> Children
		{
			get { ThrowIfDisposed(); return children ?? Enumerable.Empty<ControlContainer>(); }
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// Cleanup runs only for managed disposal, and the flag turns repeated calls into
				// no-ops. The finally block still passes every call to the base.
				if (!canDisposeManagedResources || disposed)
				{
					return;
				}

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
			{
				throw new ObjectDisposedException(GetType().ToString());
			}
		}
	}
}
