/*
 * Represents one path, identified by regularity and regular, whose format is held by a shared
 * PathFormatter. The constructor sets itself as FormatInfo on every processing block and gets its
 * routing source and destination lists from QueueContext.DisposeActivator. InUse and NumLegs are
 * worked out from the formatter's current format on each read. SearchBuilder, PrintEditor and
 * ExitForm forward changes to the propStoreInstance, FormatChangedEvent and previousLine
 * subscribers, and PrintEditor updates in-use state before its subscribers run.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace AudioServer
{
	internal class SelectionResolver : BuilderInvoker, IFormatAware
	{
		public delegate void BitmapStream(MenuItemEventArgs sender, Path.ProcessingBlockType? processingBlockType, int ioNum, int leg);

		private readonly PathFormatter pathFormatter;

		private readonly List<ProcessScope> routingDests;

		private readonly List<DeploymentTree> routingSources;

		/// <summary>
		/// Backing delegate for FormatChangedEvent; it is changed only through the compare-and-swap
		/// loops in that event's add and remove accessors.
		/// </summary>
		private Action<FormatChangeType> formatChanged;

		/// <summary>
		/// True exactly while the formatter reports a non-null format.
		/// </summary>
		public override bool InUse => GetFormat() != null;

		public IEnumerable<ProcessScope> ShowDevice
		{
			get
			{
				PriroraAssert.Assert(routingDests != null, "MasterPath.RoutingDests null");
				return routingDests;
			}
		}

		public IEnumerable<DeploymentTree> SelectToolbar
		{
			get
			{
				PriroraAssert.Assert(routingSources != null, "MasterPath.RoutingSources null");
				return routingSources;
			}
		}

		public event BitmapStream previousLine;

		public SelectionResolver(AssignerRegularity regularity, int regular, PathFormatter pathFormatter)
			: base(regularity, regular)
		{
			this.pathFormatter = pathFormatter;
			foreach (ProcessingBlock allProcessingBlock in base.AllProcessingBlocks)
			{
				allProcessingBlock.FormatInfo = this;
			}
			// Both out values fill readonly fields that are never replaced; the asserts in
			// ShowDevice and SelectToolbar check that they came back non-null.
			QueueContext.DisposeActivator(this, out routingSources, out routingDests);
			// Runs after the routing lists are set.
			OnInUseChanged(false);
		}

		public Format GetFormat()
		{
			return pathFormatter.SearchDatabase();
		}

		/// <summary>
		/// Zero when there is no format; for example, a format with NumComponents of 2 gives 2
		/// legs.
		/// </summary>
		public int NumLegs => GetFormat()?.NumComponents ?? 0;

		public PathFormatter ProcessLine()
		{
			return pathFormatter;
		}

		public event Action<FormatChangeType> propStoreInstance;

		private void RaisePropStoreInstance(FormatChangeType changeType)
		{
			this.propStoreInstance?.Invoke(changeType);
		}

		public event Action<FormatChangeType> FormatChangedEvent
		{
			add
			{
				// Combines the handler with a snapshot and swaps it in only if the field still
				// holds that snapshot; otherwise it retries with the value CompareExchange
				// returned, so two concurrent subscriptions cannot overwrite each other.
				Action<FormatChangeType> action = formatChanged;
				Action<FormatChangeType> action2;
				do
				{
					action2 = action;
					Action<FormatChangeType> value2 = (Action<FormatChangeType>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref formatChanged, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				// Same retry loop as add, using Delegate.Remove; removing a handler that is not
				// subscribed leaves the list as it was.
				Action<FormatChangeType> action = formatChanged;
				Action<FormatChangeType> action2;
				do
				{
					action2 = action;
					Action<FormatChangeType> value2 = (Action<FormatChangeType>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref formatChanged, value2, action2);
				}
				while (action != action2);
			}
		}

		private void RaiseFormatChanged(FormatChangeType changeType)
		{
			formatChanged?.Invoke(changeType);
		}

		internal void SearchBuilder(FormatChangeType changeType)
		{
			RaisePropStoreInstance(changeType);
		}

		internal void PrintEditor(FormatChangeType changeType)
		{
			// A DSP allocation change is reported as a reformat, so the path's live selection stays;
			// InUse itself is read from the format. This happens before format-changed subscribers run.
			OnInUseChanged(changeType == FormatChangeType.DspAllocation);
			RaiseFormatChanged(changeType);
		}

		internal void ExitForm(MenuItemEventArgs args, Path.ProcessingBlockType? processingBlockType, int ioNum, int leg)
		{
			// Passes the menu event arguments, block type, IO number and leg straight to the
			// previousLine subscribers.
			this.previousLine?.Invoke(args, processingBlockType, ioNum, leg);
		}
	}
}
