using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// Holds and organises a set of commands submitted to the server
	/// </summary>
	internal class SolutionTable
	{
		// ---- Home-grown Command Queue class ----

		private class CommandQueue
		{
			/// <summary>
			/// Lock used for reading and writing of the todo list.
			/// </summary>
			private readonly object todoLock = new object();

			/// <summary>
			/// Used to signal when an item is queued.
			/// </summary>
			private readonly AutoResetEvent commandEnqueuedEvent = new AutoResetEvent(false);

			/// <summary>
			/// The list of command not yet executed.
			/// </summary>
			private readonly List<ControlQueue> commandTodoQueue = new List<ControlQueue>();

			/// <summary>
			/// Queue a command.
			/// </summary>
			public void Enqueue(ControlQueue cmd, bool queueToFront = false)
			{
				// The queue is listed into this string under the lock and traced after it is
				// released, so tracing never holds up the runner thread.
				string str = "";

				lock (todoLock)
				{
					// Front insertion lets an urgent command run before earlier ones; it never
					// pre-empts the command already running.
					if (queueToFront)
					{
						commandTodoQueue.Insert(0, cmd);
					}
					else
					{
						commandTodoQueue.Add(cmd);	// For safety may only dequeue from (index 0) of this list!
					}

					// Rebuilds a snapshot of the whole queue, id and command type per line, on
					// every enqueue, so the cost grows with queue length.
					commandTodoQueue.ForEach(item => { str += item.ToggleConnection.Id.ToString() + ":" + item.ToggleConnection.CommandType + "\n"; });
				}

				trace.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
				trace.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", str);

				// Signal to anyone interested that a command has been queued.
				commandEnqueuedEvent.Set();
			}

			/// <summary>
			/// Remove a queued command.
			/// </summary>
			public ControlQueue Remove(int jobId)
			{

				lock (todoLock)
				{
					// With no match cmd is null; List.Remove(null) then returns false and the
					// method returns null, the "not found" signal used by the cancel path.
					ControlQueue cmd = commandTodoQueue.FirstOrDefault(c => c.JobId == jobId);
					return commandTodoQueue.Remove(cmd) ? cmd : null;
				}
			}

			public List<ControlQueue> GetCommandsOfType(Type type)
			{
				lock (todoLock)
				{
					// Takes every command of exactly this runtime type, not subclasses, and
					// removes them from the queue in the same locked step so none can be dequeued
					// in between.
					List<ControlQueue> commands = commandTodoQueue.Where(c => c.GetType() == type).ToList();

					if (commands.Any())
					{
						commandTodoQueue.RemoveAll(c => c.GetType() == type);
					}

					return commands;
				}
			}

			/// <summary>
			/// Get the first item in the queue, or wait if no items queued.
			/// </summary>
			public ControlQueue WaitForCommand(Action<ControlQueue> dequeued)
			{
				// The auto-reset event only wakes the waiter; the loop re-checks the list, because
				// several enqueues before a wait leave one signal and a set event may find the
				// item already taken.
				ControlQueue cmd;

				// Get the first queued item
				// Wait until command is available if queue is empty
				do
				{
					cmd = TryDequeue(dequeued);

					// If queue is empty, wait until a command is queued
					if (cmd == null)
						commandEnqueuedEvent.WaitOne();

				} while (cmd == null);

				return cmd;
			}


			/// <summary>
			/// Remove and return the first item in the TODO list
			/// </summary>
			private ControlQueue TryDequeue(Action<ControlQueue> dequeued)
			{
				// NOTE - must be thread safe when removing first item

				lock (todoLock)
				{
					// Dequeuing only from index 0 under the same lock keeps execution in queue
					// order.
					if (commandTodoQueue.Any())
					{
						ControlQueue cmd = commandTodoQueue[0];
						commandTodoQueue.RemoveAt(0);
						dequeued(cmd);
						return cmd;
					}

					return null;
				}
			}
		}


		/// <summary>
		/// The name of the thread which handles the cue
		/// </summary>
		private const string QueueThreadName = "Project Server Q-Handler";

		/// <summary>
		/// Handle to the thread which executes the command queue
		/// </summary>
		private readonly Thread commandQueueRunnerThread;

		/// <summary>
		/// Event that fires for user events e.g. undo or redo, plus all non-silent commands
		/// </summary>
		public EventHandler<TreeNodeList> userDataAvailable;

		/// <summary>
		/// Lock guarding the command currently being executed.
		/// </summary>
		private readonly object currentCommandLock = new object();

		/// <summary>
		/// Reference to the command current being executed, is kept here for command
		/// cancellation purposes.
		/// </summary>
		private ControlQueue currentCommand;

		/// <summary>
		/// Lock for when making queueing the main queueing decision
		/// </summary>
		private readonly object queueLock = new object();

		/// <summary>
		/// For managing queued commands
		/// </summary>
		private readonly CommandQueue commandQueue = new CommandQueue();

		/// <summary>
		/// Constructor.
		/// </summary>
		public SolutionTable()
		{
			// Create the command queue runner thread.
			var cmdRunnerThread = new Thread(CommandQueueRunner) {Name = QueueThreadName, IsBackground = true};
			commandQueueRunnerThread = cmdRunnerThread;
			commandQueueRunnerThread.Start();

			// Receives the runner thread right after it is started.
			ControlProviderPaneSite.DisconnectServer(commandQueueRunnerThread);
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("CommandQueue", SourceLevels.Error);

		/// <summary>
		/// Queue a command of known type.
		/// </summary>
		public int AttachContext(ControlQueue command, bool queueToFront = false)
		{
			BuilderService inst;

			try
			{
				// queueLock makes enqueue plus notification one step relative to cancellation, so
				// a cancel cannot remove a command before its queued notification is raised.
				lock (queueLock)
				{
					inst = command.ToggleConnection;

					// no exception thrown from here on in
					commandQueue.Enqueue(command, queueToFront);

					// Listeners see the command only after it is on the queue, so a listener that
					// inspects or cancels it finds it there.
					NotifyUserDataAvailable(inst);      // this must be last to ensure listeners report accurate reflection of the TODO queue

					trace.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
				}
			}
			catch (Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", e);

				// Any failure while queuing reaches the caller as QueueManager, with the original
				// exception kept as the inner exception.
				throw new QueueManager("Cannot queue command.", e);
			}

			return command.JobId;
		}

		/// <summary>
		/// Notify users commands
		/// </summary>
		/// <param name="data"></param>
		private void NotifyUserDataAvailable(BuilderService data)
		{
			// Copies the delegate first so a listener removed on another thread cannot make the
			// field null between the check and the call.
			EventHandler<TreeNodeList> handler = userDataAvailable;

			if (handler != null)
			{
				// Each listener call gets a new BuilderService built from the data rather than the
				// command's own instance.
				handler(this, new TreeNodeList(new BuilderService(data)));
			}
		}


		/// <summary>
		/// Command Runner Thread - Runs on a constant background thread, taking instructions from
		/// the TODO list and running them one at a time.
		/// </summary>
		private void CommandQueueRunner()
		{
			ControlProviderPaneSite.DisconnectServer();
			trace.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

			// The runner never exits; being a background thread, it ends with the process.
			while (true)
			{
				try
				{
					// ** Blocks until next command on queue **

					// Made current while the queue is still locked, so a cancel finds the command
					// either queued or running.
					ControlQueue cmd = commandQueue.WaitForCommand(c => { lock (currentCommandLock) currentCommand = c; });

					// ** Runs the Command **

					lock (currentCommandLock)
					{
						// Published under currentCommandLock so a cancel sees either no command or
						// this one with its handler already attached.
						currentCommand = cmd;
						currentCommand.userDataAvailable += OnCommandUserDataAvailable;
					}

					// Runs the command synchronously on this thread; the next command is not taken
					// until it returns.
					cmd.Exit();

					// ****

					trace.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", cmd);
				}
				catch (Exception e)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", e);

					// Otherwise the error is only traced and the loop carries on with the next
					// command.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
						throw;
				}
				finally
				{
					// Cleared in finally so a cancel for this job id never reaches a finished or
					// failed command.
					lock (currentCommandLock)
					{
						if (currentCommand != null)
							currentCommand.userDataAvailable -= OnCommandUserDataAvailable;
						currentCommand = null;
					}
				}
			}
		}

		private void OnCommandUserDataAvailable(object sender, TreeNodeList args)
		{
			NotifyUserDataAvailable(new BuilderService(args.Data));
		}

		/// <summary>
		/// Attempt to cancel a current or queued command.
		/// If found the command is removed and the call-back event is called with the CommandCancelResult
		/// meta value in the Result field.
		/// </summary>
		internal ActivityResolver FindDockingPane(int jobId)
		{
			// Case 1 runs under queueLock so a command cannot be enqueued and removed at the same
			// moment.
			lock (queueLock)
			{
				ControlQueue todoItem = commandQueue.Remove(jobId);

				// Case 1. Current queued command
				if (todoItem != null)
				{
					todoItem.ToggleConnection.State = TemplateSettings.sessionPosition;
					NotifyUserDataAvailable(todoItem.ToggleConnection);

					return ActivityResolver.userDataAvailable;
				}
			}

			// Stop momentarily the command queue runner from layering its result event with this event.
			lock (currentCommandLock)
			{
				// Case 2. Running command
				if (currentCommand != null && currentCommand.JobId == jobId)
				{
					// Cancelling a running command is left to the command; its result is returned
					// as is.
					return currentCommand.DisconnectBookmark();
				}

				trace.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);

				// Reached when the job id is neither queued nor running, for example when it has
				// already finished.
				return ActivityResolver.sessionPosition;
			}
		}
	}
}
