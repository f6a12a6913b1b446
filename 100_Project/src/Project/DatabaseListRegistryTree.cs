/*
 * Runs queued commands one at a time on a single background thread and allows a queued or running
 * command to be cancelled by job id. NavigateSolution adds a command under the categoryID lock,
 * optionally at the head of the queue, and raises childUrl with its status. The runner thread
 * blocks until a command is available, publishes it as the current command, forwards that
 * command's own status events through childUrl while it runs, and clears it afterwards. LoadWindow
 * first tries to remove the command from the queue and otherwise asks the running command to stop.
 * The queue lock, userDataID and categoryID are kept in a fixed order so that a cancel never
 * misses a command that is moving from the queue to the runner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	internal class DatabaseListRegistryTree
	{
		private const string urlList = "Project Server Q-Handler";
		private readonly LineEditorRegistryTree keywordsCount = new LineEditorRegistryTree();
		private readonly Thread parentVersion;
		/// <summary>
		/// Status subscribers receive a GroupStackRegistryTree for every enqueue, every cancel of a
		/// queued command, and every status change forwarded from a running command.
		/// </summary>
		public EventHandler<TextFileDictionaryRegistryTree> childUrl;
		/// <summary>
		/// The command now executing, or null. It is read and written only under userDataID.
		/// </summary>
		private ResourceServiceRegistryTree queryCache;
		private readonly object userDataID = new object();
		private readonly object categoryID = new object();

		public DatabaseListRegistryTree()
		{
            // The thread is a background thread, so this endless loop does not keep the process
            // alive, and it starts as soon as the queue object is constructed.
            parentVersion = new Thread(DisconnectDialog) { Name = urlList, IsBackground = true };
			parentVersion.Start();
			StoreEventArgsStubLoader.QuoteOptions(parentVersion);
		}

     
     private static readonly SeverityTraceSource cancelInitialized = new SeverityTraceSource("CommandQueue", System.Diagnostics.SourceLevels.Error, true, false);
		/// <summary>
		/// Returns the command's JobId. Passing true puts the command at the head of the queue, so
		/// it runs before the commands already waiting. Any failure is logged and rethrown wrapped
		/// in GroupSettingsRegistryTree.
		/// </summary>
		public int NavigateSolution(ResourceServiceRegistryTree urlList, bool cancelInitialized = false)
		{
			GroupStackRegistryTree directoryStack;
			try
			{
				lock (categoryID)
				{
					directoryStack = urlList.DisposeDirectory;
					keywordsCount.JoinAspect(urlList, cancelInitialized);
					// The event is raised while categoryID is still held, so subscribers run under
					// that lock.
					SplitStore(directoryStack);
					DatabaseListRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", urlList);
				}
			}
			catch (Exception ex)
			{
				DatabaseListRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", ex);
				throw new GroupSettingsRegistryTree("Cannot queue command.", ex);
			}
			return urlList.JobId;
		}

		private void SplitStore(GroupStackRegistryTree urlList)
		{
			// Copying the delegate to a local prevents a handler removed after the null check from
			// causing a null invocation.
			var handler = childUrl;
			if (handler != null)
			{
				handler(this, new TextFileDictionaryRegistryTree(new GroupStackRegistryTree(urlList)));
			}
		}

		/// <summary>
		/// The loop never ends. LoadControl blocks while the queue is empty, and ExtractBuilder
		/// runs each command to completion on this thread.
		/// </summary>
		private void DisconnectDialog()
		{
		 StoreEventArgsStubLoader.QuoteOptions();
			cancelInitialized.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");
			while (true)
			{
				try
				{
					// Published while the queue is still locked, so a cancel finds the command
					// either queued or running.
					var command = keywordsCount.LoadControl(c => { lock (userDataID) queryCache = c; });
					lock (userDataID)
					{
						queryCache = command;
						queryCache.childUrl += SortForm;
					}
					command.ExtractBuilder();
					cancelInitialized.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
				}
				catch (Exception ex)
				{
					cancelInitialized.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", ex);
					// When this flag is false, the exception is only logged and the runner moves
					// on to the next command. When it is true, the rethrow ends the runner thread.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
						throw;
				}
				finally
				{
					lock (userDataID)
					{
						// The handler is removed and the current command is cleared on both
						// success and failure, so a later cancel for this id reports it as not
						// found.
						if (queryCache != null)
							queryCache.childUrl -= SortForm;
						queryCache = null;
					}
				}
			}
		}

		private void SortForm(object urlList, TextFileDictionaryRegistryTree cancelInitialized)
		{
			SplitStore(new GroupStackRegistryTree(cancelInitialized.Data));
		}

		/// <summary>
		/// For example, with id 7 still queued, the command is removed, its state is set, the
		/// status is raised and childUrl is returned. If id 7 is running, its SelectMenu result is
		/// returned. Otherwise the error is logged and cancelInitialized is returned.
		/// </summary>
		internal AssemblyHelperRegistryTree LoadWindow(int urlList)
		{
			lock (categoryID)
			{
				var queueCommand = keywordsCount.UnregisterEditor(urlList);
				if (queueCommand != null)
				{
					queueCommand.DisposeDirectory.State = PageResolverRegistryTree.cancelInitialized;
					SplitStore(queueCommand.DisposeDirectory);
					return AssemblyHelperRegistryTree.childUrl;
				}
			}
			// A command dequeued after the queue check is already stored in queryCache, because
			// the dequeue callback sets it inside the queue lock.
			lock (userDataID)
			{
				if (queryCache != null && queryCache.JobId == urlList)
				{
					return queryCache.SelectMenu();
				}
				cancelInitialized.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", urlList);
				return AssemblyHelperRegistryTree.cancelInitialized;
			}
		}

	 /// <summary>
	 /// A list-based queue guarded by urlList, with an auto-reset event that wakes the runner.
	 /// </summary>
	 private class LineEditorRegistryTree
		{
			private readonly object urlList = new object();
			private readonly AutoResetEvent cancelInitialized = new AutoResetEvent(false);
			private readonly List<ResourceServiceRegistryTree> parentVersion = new List<ResourceServiceRegistryTree>();

			/// <summary>
			/// Every enqueue rebuilds a text dump of the whole queue, one "id:type" line per entry,
			/// only for tracing.
			/// </summary>
			public void JoinAspect(ResourceServiceRegistryTree urlList, bool cancelInitialized = false)
			{
				var actList = new ActivityListRegistryTree();
				actList.urlList = "";
				lock (this.urlList)
				{
					if (cancelInitialized)
					{
						parentVersion.Insert(0, urlList);
					}
					else
					{
						parentVersion.Add(urlList);
					}
					parentVersion.ForEach(actList.TestStream);
				}
				DatabaseListRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
				DatabaseListRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", actList.urlList);

			    // The signal is set after the lock is released. Missed or merged signals are
			    // harmless because LoadControl waits only when it actually finds the queue empty.
			    this.cancelInitialized.Set();
			}

			public ResourceServiceRegistryTree UnregisterEditor(int urlList)
			{
				var registryProvider = new RegistryProviderRegistryTree();
				registryProvider.urlList = urlList;
				lock (this.urlList)
				{
					var commandSettings = parentVersion.FirstOrDefault(registryProvider.TestStream);
					// When no command matches, FirstOrDefault yields null, Remove(null) returns
					// false, and the method returns null.
					return parentVersion.Remove(commandSettings) ? commandSettings : null;
				}
			}

			/// <summary>
			/// Removes and returns every command whose runtime type is exactly the given type;
			/// subclasses do not match.
			/// </summary>
			public List<ResourceServiceRegistryTree> InsertPane(Type urlList)
			{
				var controlList = new ControlListRegistryTree();
				controlList.urlList = urlList;
				lock (this.urlList)
				{
					var command = parentVersion.Where(controlList.TestStream).ToList();
					if (command.Any())
					{
						parentVersion.RemoveAll(controlList.DetachBookmark);
					}
					return command;
				}
			}

			public ResourceServiceRegistryTree LoadControl(Action<ResourceServiceRegistryTree> dequeued)
			{
				ResourceServiceRegistryTree command;
				do
				{
					command = QuoteOptions(dequeued);
					if (command == null)
					{
						// An auto-reset signal left over from an earlier enqueue can wake this
						// wait with nothing queued, and the loop then simply checks again.
						cancelInitialized.WaitOne();
					}
				} while (command == null);
				return command;
			}

			private ResourceServiceRegistryTree QuoteOptions(Action<ResourceServiceRegistryTree> dequeued)
			{
				lock (urlList)
				{
					if (parentVersion.Any())
					{
						var queueCommand = parentVersion[0];
						parentVersion.RemoveAt(0);
						// The callback runs before the queue lock is released, so the command
						// becomes visible as running at the same moment it leaves the queue.
						dequeued(queueCommand);
						return queueCommand;
					}
					return null;
				}
			}
		private sealed class ActivityListRegistryTree
		{
		 public string urlList;

		 public void TestStream(ResourceServiceRegistryTree urlList)
		 {
			this.urlList += urlList.DisposeDirectory.Id.ToString() + ":" + urlList.DisposeDirectory.CommandType + "\n";
		 }
		}
		private sealed class RegistryProviderRegistryTree
		{
		 public int urlList;

		 public bool TestStream(ResourceServiceRegistryTree urlList)
		 {
			return urlList.JobId == this.urlList;
		 }
		}
		private sealed class ControlListRegistryTree
		{
		 public Type urlList;

		 public bool TestStream(ResourceServiceRegistryTree urlList)
		 {
			return urlList.GetType() == this.urlList;
		 }

		 public bool DetachBookmark(ResourceServiceRegistryTree urlList)
		 {
			return urlList.GetType() == this.urlList;
		 }
		}
		}
	}
}
