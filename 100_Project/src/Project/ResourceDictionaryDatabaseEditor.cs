using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Project;
using PRIRORA.NetworkTypes.Project.Commands;

namespace Project
{
	/// <summary>
	/// This class works off the command queue contained in the projects system. 
	/// </summary>
	internal class ResourceDictionaryDatabaseEditor
	{
		/// <summary>
		/// Each instance starts one background runner thread under this name, so more than one
		/// instance means several threads pulling from their own queues.
		/// </summary>
		private const string ThreadName = "Project Server Q-Handler";
		private readonly Thread runnerThread;
		public EventHandler<ServerCommandDataEventArgs> namesInstance;
		private readonly object currentCommandLock = new object();
		private readonly object queueLock = new object();
		private readonly CommandQueue queue = 
		new CommandQueue();
		private ServerCommand currentCommand;
		private readonly AssignerFunction queueContentsFunction;

		/// <summary>
		/// Hook up a polling thread to signal the command executor
		/// </summary>
		public ResourceDictionaryDatabaseEditor()
		{
			// Displays get queue snapshots through this function; it is pushed to from
			// OnQueueContentsChanged, not polled.
			queueContentsFunction =
				new ProjectStatusAssignerFunction<ServerCommandInfoListValueEventArgs>(
					"ShowfileCommandQueueContents",
					AssignerRegularity.Rare,0,0,
					new ServerCommandInfoListValueEventArgs());

			// This is wired before the thread starts so the first queue change already reaches
			// displays.
			queue.ContentsChanged += OnQueueContentsChanged;
			// IsBackground lets the process exit while the runner is blocked in Dequeue, which has
			// no timeout.
			runnerThread = new Thread(RunCommands) { Name = ThreadName, IsBackground = true };
			runnerThread.Start();
			ThreadManager.Add(runnerThread);
		}

		private static readonly SeverityTraceSource log =
			new SeverityTraceSource("CommandQueue", SourceLevels.Error);

		/// <summary>
		/// Queue a command.
		/// </summary>
		/// <param Name="command">The command to execute.</param>
		/// <param Name="atFront">If true, put the command at the front of the queue.</param>
		/// <returns>The unique ID for the command job.</returns>
		public int TestEmulator(ServerCommand command,bool atFront = false)
		{
			int jobId;
			try
			{
				// Allow the queue to get poked by another thread (cancel command, for instance)
				lock (queueLock)
				{
					// The data is taken before Enqueue, because the runner thread may dequeue and
					// start changing the command straight away.
					ServerCommandData commandData = command.CommandData;
					queue.Enqueue(command, atFront);
					NotifyCommandDataChanged(commandData);

					log.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
				}
			}
			catch(Exception ex)
			{
				log.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", ex);
				// Failures are logged and wrapped, so callers only see ProjectCommandException and
				// never get a job ID for a command that was not queued.
				throw new ProjectCommandException("Cannot queue command.", ex);
			}
			// JobId is read after queueing; callers use it later to cancel through ProcessDrive.
			jobId = command.JobId;
			return jobId;
		}

		/// <summary>
		/// Tell anyone who might be interested that queue contents have changed
		/// </summary>
		/// <param Name="data"></param>
		private void NotifyCommandDataChanged(ServerCommandData data)
		{
			// The delegate is copied so a listener removed on another thread between the check and
			// the call cannot cause a null call.
			EventHandler<ServerCommandDataEventArgs> temp = namesInstance;

			if (temp != null)
			{
				// Listeners get a copy, so they never hold the live data the runner is still
				// changing.
				ServerCommandData commandData = new ServerCommandData(data);
				temp(this, new ServerCommandDataEventArgs(commandData));
			}
		}

		/// <summary>
		/// This method loops until stopped, executing commands from the queue.
		/// </summary>
		private void RunCommands()
		{
			ThreadManager.Add();

			log.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

			// Shutdown is only checked between commands; a command that is running, or an empty
			// queue blocked in Dequeue, keeps the loop from seeing it.
			while (!LifetimeManagement.ApplicationIsShuttingDown)
			{
				try
				{
					// The command is made current while the queue is still locked, so ProcessDrive
					// finds it either queued or running.
					ServerCommand command = queue.Dequeue(c => { lock (currentCommandLock) { currentCommand = c; } });
					// currentCommand is set under the lock so ProcessDrive sees either no command
					// or the whole command, never a half-set one.
					lock (currentCommandLock)
					{
						currentCommand = command;					// so we know what the executing command is

						// The handler is added to each command once, and removed when it ends.
						currentCommand.CommandStatusHandler += OnCommandStatus;		// pick up command events
					}

					command.Execute();
					log.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
				}
				catch(Exception ex)
				{
					log.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", ex);
					// The exception is rethrown only when the process policy asks for it;
					// otherwise the loop goes on with the next command.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
				finally
				{
					// This is cleared even after a failure, so a later cancel cannot target a
					// command that has finished.
					lock (currentCommandLock)
					{
						if (currentCommand != null)
						{
							currentCommand.CommandStatusHandler -= OnCommandStatus;
						}
						currentCommand = null;
					}
				}
			}
		}

		/// <summary>
		/// Just pass these out to our listeners.
		/// </summary>
		/// <param Name="sender"></param>
		/// <param Name="e"></param>
		private void OnCommandStatus(object sender, ServerCommandDataEventArgs e)
		{
			NotifyCommandDataChanged(new ServerCommandData(e.Data));
		}

		private void OnQueueContentsChanged(object sender, ServerCommandInfoListValueEventArgs e)
		{
			queueContentsFunction.SendToDisplays(e);
		}


		/// <summary>
		/// Try to cancel the command.
		/// </summary>
		/// <param Name="jobId">The job ID to cancel.</param>
		/// <returns></returns>
		internal CancelRequestState ProcessDrive(int jobId)
		{
			CancelRequestState result;

			// Queue removal comes first; a command still waiting is dropped at once and never
			// runs.
			lock (queueLock)
			{
				// If the command is in the queue, pull it out...
				ServerCommand queuedCommand = queue.RemoveJob(jobId);
				if (queuedCommand != null)
				{
					queuedCommand.CommandData.State = CommandState.RemovedFromQueue;
					NotifyCommandDataChanged(queuedCommand.CommandData);
					return CancelRequestState.Finished;
				}
			}

			// If it's executing, cancel it now...
			lock (currentCommandLock)
			{
				// A running command is cancelled only by asking it; the command's answer, which
				// may be a refusal, is returned as it is.
				if (currentCommand != null && currentCommand.JobId == jobId)
				{
					result = currentCommand.RequestCancel();
					return result;
				}
				log.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
				// An ID that is in neither the queue nor current execution, such as a finished or
				// unknown job, is rejected.
				result = CancelRequestState.Rejected;
			}
			return result;
		}

		/// <summary>
		/// This class works like a queue, but it has extra methods for removing items, and it reports its contents when they change.
		/// </summary>
		private class CommandQueue
		{
			private readonly object syncRoot = new object();
			/// <summary>
			/// AutoResetEvent wakes exactly one waiter per Set; Dequeue tries again before waiting,
			/// so a Set that comes with no one waiting is not lost.
			/// </summary>
			private readonly AutoResetEvent itemQueuedEvent = new AutoResetEvent(false);
			private readonly List<ServerCommand> commands = new List<ServerCommand>();

			public CommandQueue()
			{
			}

			public event EventHandler<ServerCommandInfoListValueEventArgs> ContentsChanged;

			public void Enqueue(ServerCommand command, bool atFront = false)
			{
				lock (syncRoot)
				{
					ResourceDictionaryDatabaseEditor.log.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
					if (atFront)
					{
						commands.Insert(0,command);
					}
					else
					{
						commands.Add(command);
					}
					OnContentsChanged();
				}
				// Set is called outside syncRoot so the woken runner does not straight away block
				// on the lock this method still holds.
				itemQueuedEvent.Set();	// let the runner know there's new content in the queue
			}

			/// <summary>
			/// This is only called while syncRoot is held, so the list cannot change while the
			/// snapshot is taken. Listener exceptions are logged and swallowed so a failing display
			/// cannot undo or block a queue change.
			/// </summary>
			private void OnContentsChanged()
			{
				try
				{
					string contents = "";
					List<ServerCommandData> clientData = commands.Select(a => a.CommandData).ToList();

					clientData.ForEach(a => contents += a.Id.ToString() + ":" + a.CmdType + "\n");
					ResourceDictionaryDatabaseEditor.log.TraceEvent(TraceEventType.Information, 0, "OnContentsChanged: queue is now: {0}", contents);

					// Displays get only ID and type, not the commands themselves.
					List<CommandInfo> commandInfo = clientData.Select(a => new CommandInfo(a.Id, a.CmdType)).ToList();

					ContentsChanged?.Invoke(this,new ServerCommandInfoListValueEventArgs(commandInfo));
				}
				catch (Exception ex)
				{
					ResourceDictionaryDatabaseEditor.log.TraceEvent(TraceEventType.Error, 0, "OnContentsChanged: threw: {0}", ex);
				}
			}

			public ServerCommand RemoveJob(int jobId)
			{
				lock (syncRoot)
				{
					ServerCommand queuedCommand = commands.FirstOrDefault(a => a.JobId == jobId);
					// When no job matches, FirstOrDefault gives null and Remove(null) returns
					// false, so the result is null. Listeners are still notified.
					ServerCommand result = commands.Remove(queuedCommand) ? queuedCommand : null;

					OnContentsChanged();
					return result;
				}
			}

			public List<ServerCommand> RemoveAllOfType(Type commandType)
			{
				lock (syncRoot)
				{
					// The type must match exactly; subclasses of commandType are not removed.
					List<ServerCommand> removed = commands.Where(a => a.GetType() == commandType).ToList();

					if (removed.Count > 0)
					{
						// strip them out
						commands.RemoveAll(command => command.GetType() == commandType);
					}
					OnContentsChanged();
					return removed;
				}
			}

			/// <summary>
			/// Dequeues an item. If the queue is empty, this function blocks until an item is queued.
			/// </summary>
			/// <returns></returns>
			public ServerCommand Dequeue(Action<ServerCommand> dequeued)
			{
				ServerCommand result;
				do
				{
					// if queue is empty, wait for an event to fire
					result = TryDequeue(dequeued);
					// A null result means the queue was empty, so the loop waits and then tries
					// again.
					if (result == null) itemQueuedEvent.WaitOne();
				} while (result == null);

				return result;
			}

			private ServerCommand TryDequeue(Action<ServerCommand> dequeued)
			{
				lock (syncRoot)
				{
					ResourceDictionaryDatabaseEditor.log.TraceEvent(TraceEventType.Information, 0, "Queue.Dequeue called: ");
					if (commands.Count > 0)
					{
						ServerCommand result = commands[0];
						// Items are taken from index 0, so atFront commands run next. Among
						// several atFront commands, the last one queued runs first.
						commands.RemoveAt(0);
						OnContentsChanged();
						dequeued(result);
						return result;
					}
					return null;
				}
			}
		}
	}
}
