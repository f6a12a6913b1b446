/*
 * TagAssignments maps tag strings built from local/remote, application type and slot index to
 * assignments, guarding every access with a lock on its dictionary and raising TagAdded or
 * TagRemoved with copies of the data. CommandProgressHandlers keeps one progress callback per
 * command ID, reports percentages, and on completion signals the reset event and drops the entry.
 * LocalProxyClient and NetworkProxyClient are the two ProxyClient transports: one hands work
 * requests to an in-process callback, the other to the WCF callback channel of a stored
 * OperationContext. Clones of either share the original's RequestTxRx.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;

namespace Project
{
	class TagAssignments
	{
		/// <summary>
		/// The address this instance treats as its own; UpdateIpAddress rewrites entries that match
		/// it and then replaces it.
		/// </summary>
		string ipAddress;
		/// <summary>
		/// Both events are raised while the tags lock is held, so handlers run under that lock.
		/// </summary>
		public System.EventHandler<ViewSiteBuilderType> TagAdded;
		public System.EventHandler<ViewSiteBuilderType> TagRemoved;
		/// <summary>
		/// One assignment per tag string; the dictionary also serves as the lock object, and
		/// enumeration follows key order.
		/// </summary>
		readonly SortedDictionary<string, TagAssignmentData> tags = new SortedDictionary<string, TagAssignmentData>();

		public TagAssignments(string ipAddress)
		{
			this.ipAddress = ipAddress;
		}

		static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(TagAssignments),
		                                                                    SourceLevels.Warning, true, false);

		public bool AddTag(TagAssignmentData assignment)
		{
			// Slot 0 and any slot above Server.MaxLocalClientIndex are rejected before a tag is
			// built.
			if (assignment.SlotIndex > Server.MaxLocalClientIndex || assignment.SlotIndex == 0)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid",
				                 assignment.SlotIndex);
				return false;
			}

			string tag = CreateTagString(assignment);

			lock (tags)
			{
				// A duplicate tag is refused and the existing assignment is kept, so the first
				// assignment for a tag wins.
				if (tags.ContainsKey(tag))
				{
					trace.TraceEvent(TraceEventType.Error, 0,
					                 "AddTag: Tag {0} is already assigned to {1}",
					                 tag, tags[tag].MachineIpAddr);

					return false;
				}

				tags[tag] = assignment;

				RaiseEvent(TagAdded, tag, assignment);

				return true;
			}
		}

		public bool RemoveTag(TagAssignmentData assignment)
		{
			// The tag is rebuilt from the assignment, so only its network group, AppType and
			// SlotIndex decide what is removed; its IP address is not compared.
			string tag = CreateTagString(assignment);
			lock (tags)
			{
				return RemoveTagInternal(tag);
			}
		}

		public bool RemoveTagsForIpAddress(string machineIpAddr)
		{
			if (string.IsNullOrWhiteSpace(machineIpAddr))
			{
				return false;
			}

			lock (tags)
			{
				// ToArray takes a snapshot, because removing entries while enumerating the
				// dictionary itself would throw.
				KeyValuePair<string, TagAssignmentData>[] removed =
					tags.Where(_ => _.Value.MachineIpAddr.Equals(machineIpAddr)).ToArray();

				foreach (KeyValuePair<string, TagAssignmentData> keyValuePair in removed)
				{
					RemoveTagInternal(keyValuePair.Key);
				}

				// True if at least one entry matched; a null or whitespace address returns false
				// without touching the dictionary.
				return removed.Any();
			}
		}

		public string GetTagForClient(ProxyClientDetails details)
		{
			lock (tags)
			{
				// With no match FirstOrDefault yields a default pair whose Key is null, which ??
				// turns into an empty string; with several matches the lowest tag in key order
				// wins.
				return tags.FirstOrDefault(_ => _.Value.AppType == details.Type
				                           && _.Value.MachineIpAddr == details.IpAddress).Key ??
				       string.Empty;
			}
		}

		public bool IsTagAssigned(string tag)
		{
			lock (tags)
			{
				return tags.ContainsKey(tag);
			}
		}

		public void UpdateIpAddress(string newIpAddress)
		{
			lock (tags)
			{
				// Only the stored values are changed, not the keys, so enumerating while updating
				// is allowed and tags stay the same.
				foreach (KeyValuePair<string, TagAssignmentData> keyValuePair in tags)
				{
					if (keyValuePair.Value.MachineIpAddr == ipAddress)
					{
						keyValuePair.Value.MachineIpAddr = newIpAddress;

						Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}", keyValuePair.Key,
						                  keyValuePair.Value.MachineIpAddr, keyValuePair.Value.AppType,
						                  keyValuePair.Value.SlotIndex, keyValuePair.Value.NetworkGroupName);
					}
				}

				ipAddress = newIpAddress;
			}
		}

		string CreateTagString(TagAssignmentData assignment)
		{
			bool isLocal = assignment.NetworkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup());

			// For example, an assignment in the current network group with AppType Preview and
			// slot 3 gives "LocalPreview3".
			string tag = $"{(isLocal ? "Local" : "Remote")}{assignment.AppType}{assignment.SlotIndex}";

			trace.TraceEvent(TraceEventType.Verbose, 0, "CreateTagString: made {0}", tag);

			return tag;
		}

		bool RemoveTagInternal(string tag)
		{
			// Callers already hold this lock; Monitor locks are re-entrant, so taking it again
			// does not block.
			lock (tags)
			{
				if (tags.ContainsKey(tag))
				{
					TagAssignmentData assignment = tags[tag];

					tags.Remove(tag);

					RaiseEvent(TagRemoved, tag, assignment);

					return true;
				}

				return false;
			}
		}

		void RaiseEvent(EventHandler<ViewSiteBuilderType> handler, string tag,
		                TagAssignmentData assignment)
		{
			EventHandler<ViewSiteBuilderType> eventHandler = handler;

			// Handlers get a new TagAssignmentData built from the stored fields rather than the
			// stored object.
			eventHandler?.Invoke(this,
			                     new ViewSiteBuilderType
			                     {
				                     Tag = tag,
				                     Data = new TagAssignmentData(
				                     assignment.AppType,
				                     assignment.MachineIpAddr,
				                     assignment.NetworkGroupName,
				                     assignment.SlotIndex)
			                     });
		}

		public void DumpTags()
		{
			lock (tags)
			{
				foreach (KeyValuePair<string, TagAssignmentData> keyValuePair in tags)
				{
					Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}", keyValuePair.Key,
					                  keyValuePair.Value.MachineIpAddr, keyValuePair.Value.AppType,
					                  keyValuePair.Value.SlotIndex, keyValuePair.Value.NetworkGroupName);
				}
			}
		}
	}

	class CommandProgressHandlers
	{
		readonly SeverityTraceSource trace;
		/// <summary>
		/// Entries are added by RegisterHandler and removed once UpdateProgress sees the command
		/// finish.
		/// </summary>
		readonly Dictionary<int, ProgressFeedbackData> handlers = new Dictionary<int, ProgressFeedbackData>();

		public CommandProgressHandlers(SeverityTraceSource trace)
		{
			this.trace = trace;
		}

		public void RegisterHandler(int commandId, ProgressFeedbackData feedback)
		{
			// A second registration for the same ID is logged and ignored, keeping the first
			// feedback.
			if (!handlers.ContainsKey(commandId))
			{
				handlers[commandId] = feedback;
			}
			else
			{
				trace.TraceEvent(TraceEventType.Error, 0,
				                 "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
			}
		}

		public void UpdateProgress(int commandId, ServerCommandData command)
		{
			bool finished = command.State == CommandState.CommandFinished ||
			                command.State == CommandState.RemovedFromQueue;

			// Both finished states report 100; RangeLimit(0, 99) keeps running commands below
			// that, so 100 only ever signals completion.
			int percent = finished ? 100 : command.CompletionPercent.RangeLimit(0, 99);

			try
			{
				// Updates for unregistered IDs are ignored.
				if (handlers.ContainsKey(commandId))
				{
					ProgressFeedbackData feedback = handlers[commandId];

					try
					{
						feedback.Handler?.Invoke(this, new IntValueEventArgs(percent));
					}
					finally
					{
						// The finally block sets the reset event and removes the entry even when
						// the handler throws; that exception then reaches the outer catch and is
						// only logged.
						if (finished)
						{
							feedback.CompletionResetEvent.Set();

							handlers.Remove(commandId);
						}
					}
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
				                 "Exception when calling event handler for command ID {0}: {1}", commandId, ex);
			}
		}
	}

	class LocalProxyClient : ProxyClient
	{
		readonly IProjectServiceCallback callback;

		public LocalProxyClient(ProxyClientDetails details, Guid uniqueId,
		                        IProjectServiceCallback callback, ThreadPriority priority)
		 : base(details, uniqueId)
		{
			this.callback = callback;

			// Each public construction gets its own request queue at the given priority; the
			// private constructor lets clones reuse one.
			TxRx = new RequestTxRx("Local ProxyClient requests", priority);
		}

		LocalProxyClient(ProxyClientDetails details, Guid uniqueId, IProjectServiceCallback callback, RequestTxRx txRx)
		 : base(details, uniqueId)
		{
			this.callback = callback;

			TxRx = txRx;
		}

		/// <summary>
		/// Readiness depends only on having a callback.
		/// </summary>
		public override bool CommsReady => !(callback == null);

		protected override void ExecuteViaQueue(ClientWorkRequest request)
		{
			callback.ExecuteWorkRequest(request);
		}

		public override ProxyClient Clone()
		{
			// Details are copied, while the callback, UniqueId and TxRx are shared with the
			// original.
			LocalProxyClient clone = new LocalProxyClient(new ProxyClientDetails(Details), UniqueId, callback, TxRx);

			return clone;
		}
	}

	class NetworkProxyClient : ProxyClient
	{
		/// <summary>
		/// Holds the WCF operation context whose channel carries callbacks; set from outside
		/// through CurrentContext.
		/// </summary>
		OperationContext currentContext;

		public NetworkProxyClient(ProxyClientDetails details, Guid uniqueId)
		 : base(details, uniqueId)
		{
			TxRx = new RequestTxRx("NetworkProxyClient " + uniqueId + " requests",
			                       ThreadPriority.BelowNormal);
		}

		NetworkProxyClient(ProxyClientDetails details, Guid uniqueId, RequestTxRx txRx)
		 : base(details, uniqueId)
		{
			TxRx = txRx;
		}

		public OperationContext CurrentContext
		{
			get => currentContext;

			set => currentContext = value;
		}

		public IContextChannel Channel => CurrentContext?.Channel;

		public bool ChannelOpen
		{
			// Needs a context with a channel in the Opened state; a missing context counts as
			// closed.
			get { return Channel != null && Channel.State == CommunicationState.Opened; }
		}

		public override bool CommsReady => ChannelOpen;

		protected override void ExecuteViaQueue(ClientWorkRequest request)
		{
			// When the channel is not open the request is dropped with an error trace, and send
			// exceptions are logged rather than rethrown.
			if (ChannelOpen)
			{
				try
				{
					//send via the wcf callback client.
					CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
				}
				catch (Exception e)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "ExecuteViaQueue: sending threw exception: {0}",
					                 e);
				}
			}
			else
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "ExecuteViaQueue: the channel was not open for " +
				                                        "sending");
			}
		}

		public override ProxyClient Clone()
		{
			NetworkProxyClient clone = new NetworkProxyClient(new ProxyClientDetails(Details),
			                                                  UniqueId, TxRx);
			// The clone reuses the same context and therefore the same callback channel.
			clone.CurrentContext = CurrentContext;
			return clone;
		}
	}
}
