/*
 * Buffers pending component states in arrival order so they can be sent as bulk-status Arguments.
 * Entries are added through FreeAssistant or ViewPackage, and each call raises the lockList event.
 * AllocateTreeNode drains the whole list and PrintDialog drains part of it. All list access
 * happens under one lock. When a component validated by bulk status is buffered again, an earlier
 * entry for the same parameter can be replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;
using Result = PRIRORA.WelveZo.Implementation.Operations.Result;
namespace PRIRORA.WelveZo.Device
{
	internal sealed class ReferenceManager : ActionSerializer
	{
		public event EventHandler lockList;

		private sealed class ChannelMatcher
		{
			public RenraTroDeviceComponent component;

			public ChannelMatcher()
			{
			}

			internal bool IsSameChannel(KeyValuePair<RenraTroDeviceComponent, object> entry)
			{
				// Matches by channel only; ViewPackage compares the parameter and ownership domain
				// itself.
				return entry.Key.Id.Channel == this.component.Id.Channel;
			}
		}

		private readonly object syncRoot = new object();

		private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates = new List<KeyValuePair<RenraTroDeviceComponent, object>>();

		public ReferenceManager()
		{
		}

		internal bool CloneAssembly()
		{
			bool result;
			lock (syncRoot)
			{
				result = bufferedStates.Any<KeyValuePair<RenraTroDeviceComponent, object>>();
			}
			return result;
		}

		internal Arguments AllocateTreeNode()
		{
			Arguments result;
			lock (syncRoot)
			{
				result = new Arguments(Result.SetBulkStatusState, TextFileSettings.ShowTreeNode(bufferedStates, false));
				OpenIcon(TraceEventType.Verbose, "Pulling buffered states: {0}.", new object[]
				{
					result
				});
				bufferedStates.Clear();
			}
			return result;
		}

		internal Arguments PrintDialog(int count)
		{
			Arguments result = null;
			lock (syncRoot)
			{
				// The first count entries are taken in order and the rest are kept. For example,
				// five buffered entries with count 2 send the first two and leave three. A count
				// larger than the list takes everything.
				List<KeyValuePair<RenraTroDeviceComponent, object>> taken = bufferedStates
					.Take(count)
					.ToList<KeyValuePair<RenraTroDeviceComponent, object>>();
				List<KeyValuePair<RenraTroDeviceComponent, object>> remaining = bufferedStates
					.Skip(count)
					.ToList<KeyValuePair<RenraTroDeviceComponent, object>>();
				result = new Arguments(Result.SetBulkStatusState, TextFileSettings.ShowTreeNode(taken, false));
				OpenIcon(TraceEventType.Verbose, "Pulling buffered states: {0}.", new object[]
				{
					result
				});
				bufferedStates.Clear();
				bufferedStates.AddRange(remaining);
			}
			return result;
		}

		internal bool FreeAssistant(RenraTroDeviceComponent component, object state)
		{
			return ViewPackage(new List<KeyValuePair<RenraTroDeviceComponent, object>>
			{
				new KeyValuePair<RenraTroDeviceComponent, object>(component, state)
			});
		}

		internal bool ViewPackage(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> entries)
		{
			PriroraAssert.Assert(entries != null);
			lock (syncRoot)
			{
				foreach (KeyValuePair<RenraTroDeviceComponent, object> entry in entries)
				{
					ReferenceManager.ChannelMatcher matcher = new ReferenceManager.ChannelMatcher();
					matcher.component = entry.Key;
					object state = entry.Value;
					// Only the last buffered entry on the same channel is checked. If the
					// component is bulk-status validated and that entry has the same parameter and
					// ownership domain, it is removed so the new state supersedes it. An older
					// match sitting behind a different parameter on that channel stays.
					int index = bufferedStates.FindLastIndex((matcher.IsSameChannel));
					if (matcher.component.IsValidatedByBulkStatus && index >= 0)
					{
						if (bufferedStates[index].Key.Id.ParameterId == matcher.component.Id.ParameterId)
						{
							if (bufferedStates[index].Key.Id.OwnershipDomainId == matcher.component.Id.OwnershipDomainId)
							{
								OpenIcon(TraceEventType.Verbose, "Removing previously Buffered State for {0}.", new object[]
								{
									matcher.component
								});
								bufferedStates.RemoveAt(index);
							}
						}
					}
					// The new entry always goes to the end, keeping arrival order for draining.
					bufferedStates.Add(entry);
					OpenIcon(TraceEventType.Verbose, "Buffered {0} for {1}.", new object[]
					{
						state,
						matcher.component
					});
				}
			}
			// Raised outside the lock, once per call, even when the sequence was empty.
			OnStatesBuffered();
			return true;
		}

		private void OnStatesBuffered()
		{
			EventHandler handler = lockList;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected override void FreeVector(bool disposing)
		{
			try
			{
				if (disposing)
				{
					lock (syncRoot)
					{
						bufferedStates.Clear();
					}
				}
			}
			finally
			{
				base.FreeVector(disposing);
			}
		}
	}

}
