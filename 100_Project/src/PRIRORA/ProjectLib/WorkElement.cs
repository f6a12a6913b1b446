/*
 * Runs units of work arranged as a tree. Building an element with a parent adds it to the parent's
 * child list and subscribes the parent to its status events, so every Started, Finished or
 * Cancelled event bubbles up to the root. Run wraps the subclass's DoTheWork with an optional
 * thread-priority change, timing, status events and exception handling. RequestCancel first checks
 * that the whole subtree can be cancelled, then marks every element with one shared CancelRequest
 * that Run checks before working. A per-element lock guards the child list, the execution detail
 * and Info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace PRIRORA.ProjectLib
{
	public abstract class WorkElement
	{
		public const string DefaultErrorString = "Showfile command error.";

		public event EventHandler<WorkElementStatusChangeEventArgs> WorkElementStatusChange;

		public string UserWarningMessage { get; protected set; }
		public string UserErrorMessage { get; protected set; }

		public ThreadPriority? Priority { get; private set; }

		public int CompletionPercent
		{
			get
			{
				lock (Lock)
				{
					return executionDetail.CompletionPercent;
				}
			}
			private set
			{
				lock (Lock)
				{
					executionDetail.CompletionPercent = value;
				}
			}
		}

		public int ExecutionTicks
		{
			get
			{
				lock (Lock)
				{
					return executionDetail.ExecutionTicks;
				}
			}
		}

		public ElementInfo Info
		{
			get
			{
				lock (Lock)
				{
					return info;
				}
			}
		}

		private object Lock { get { return _lock; } }

		protected List<WorkElement> ChildList
		{
			get
			{
				lock (Lock)
				{
					return childList;
				}
			}
		}

		private int ClearDatabase
		{
			get
			{
				lock (Lock)
				{
					return childList.Count;
				}
			}
		}

		public List<WorkElementData> InputData { get; private set; }
		public List<WorkElementData> OutputData { get; private set; }
		public List<WorkElementData> FeedbackData { get; private set; }

		private readonly ElementInfo info;

		private readonly List<WorkElement> childList = new List<WorkElement>();

		private readonly WorkElementExecutionDetail executionDetail = new WorkElementExecutionDetail();

		private readonly object _lock = new object();

		/// <summary>
		/// Root constructor: hierarchy position 0, and the last ElementInfo argument is 0.
		/// </summary>
		protected WorkElement(int jobId, string description, ThreadPriority? priority = null)
		{
			Priority = priority;
			info = new ElementInfo(jobId, description, 0, 0);
			OrderProcess();
		}

		protected WorkElement(WorkElement parentElement, string description, ThreadPriority? priority = null)
		{
			// A child inherits the parent's priority unless a priority is passed in.
			Priority = parentElement.Priority;
			if (priority != null)
			{
				Priority = priority;
			}
			// ClearDatabase is read before this child is added, so it holds the number of children
			// that already exist; for example, a third child gets 2.
			info = new ElementInfo(parentElement.Info.JobId, description, parentElement.Info.HierarchyPosition + 1, parentElement.ClearDatabase);
			parentElement.AddChildWorkElement(this);
			parentElement.ConnectToChildEvents(this);
			OrderProcess();
		}

		public void Run()
		{
			// Every element in a cancelled subtree holds the same request object, so only the
			// first one to run raises Cancelled and sets Finished. The others see Finished and
			// return without an event.
			if (executionDetail.CancelRequest != null)
			{
				if (executionDetail.CancelRequest.State == CancelRequestState.Pending)
				{
					OpenProject(new WorkElementStatusChangeEventArgs(this, StatusChangeEventType.Cancelled));
					executionDetail.CancelRequest.State = CancelRequestState.Finished;
				}

				if (executionDetail.CancelRequest.State == CancelRequestState.Finished)
				{
					return;
				}
			}

			ThreadPriority? prevPriority = null;

			try
			{
				if (Priority != null)
				{
					// The old priority is saved so the finally block can restore it on the pooled
					// or caller thread.
					prevPriority = Thread.CurrentThread.Priority;
					Thread.CurrentThread.Priority = Priority.Value;
					TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Run: [{0}] set prioriy to {1}", this, Priority.Value);
				}

				// The start tick is set before Started is raised, so listeners already see a
				// running ExecutionTicks.
				executionDetail.ExecutionStartTicks = Environment.TickCount;
				OpenProject(new WorkElementStatusChangeEventArgs(this, StatusChangeEventType.Started));
				TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Run: started for {0}", info);
				DoTheWork();
				// Setting 100 here lets ExecutionTicks use the end tick; if DoTheWork throws, the
				// percent is not set.
				CompletionPercent = 100;
				TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Run: finished for {0}", info);
				OpenProject(new WorkElementStatusChangeEventArgs(this, StatusChangeEventType.Finished));
			}
			catch (WorkElementInvalidOperationException ex)
			{
				// This exception type skips the error event and goes straight to HandleException.
				HandleException(ex);
			}
			catch (Exception ex)
			{
				TraceSource.TraceEvent(TraceEventType.Warning, 0, "Run: Element '{0}' threw: {1}", info, ex.Message);
				// Other exceptions raise an error event with the user message and full exception
				// text, then are wrapped for HandleException.
				OpenProject(new WorkElementErrorEventArgs(this, UserErrorMessage, ex.ToString()));
				HandleException(new WorkElementInvalidOperationException(UserErrorMessage, Info, ex));
			}
			finally
			{
				if (prevPriority != null)
				{
					Thread.CurrentThread.Priority = prevPriority.Value;
					TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Run: [{0}] restore priority.", this);
				}

				executionDetail.ExecutionEndTicks = Environment.TickCount;
				TraceSource.TraceEvent(TraceEventType.Information, String.Format("Run: [{0}] took {1} ms.", this, executionDetail.ExecutionTicks));
			}

			// The warning is sent only if Run returns normally; an exception from HandleException
			// skips it.
			if (!String.IsNullOrEmpty(UserWarningMessage))
			{
				StatusBar.SendMessage(new WarningMsgEventArgs(UserWarningMessage, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
			}
		}

		/// <summary>
		/// Returns Rejected and marks nothing if any element in the subtree refuses cancellation.
		/// </summary>
		public CancelRequestState RequestCancel()
		{
			if (!DoCancelCheck())
			{
				return CancelRequestState.Rejected;
			}

			DoCancel(new CancelRequest());
			return CancelRequestState.Pending;
		}

		/// <summary>
		/// Recursive check that stops at the first element whose CanBeCancelled is false.
		/// </summary>
		protected bool DoCancelCheck()
		{
			if (!CanBeCancelled())
			{
				return false;
			}

			foreach (WorkElement child in SnapshotChildren())
			{
				if (!child.DoCancelCheck())
				{
					return false;
				}
			}

			return true;
		}

		protected void DoCancel(CancelRequest request)
		{
			executionDetail.CancelRequest = request;
			foreach (WorkElement child in SnapshotChildren())
			{
				child.DoCancel(request);
			}
		}

		/// <summary>
		/// Copying under the lock lets callers walk the children without holding the lock while
		/// they recurse.
		/// </summary>
		private WorkElement[] SnapshotChildren()
		{
			lock (Lock)
			{
				return childList.ToArray();
			}
		}

		protected abstract void DoTheWork();

		protected virtual bool CanBeCancelled()
		{
			return true;
		}

		/// <summary>
		/// Called once from each constructor; the asserts guard against a second initialisation.
		/// </summary>
		private void OrderProcess()
		{
			PriroraAssert.Assert(InputData == null);
			PriroraAssert.Assert(OutputData == null);
			PriroraAssert.Assert(FeedbackData == null);

			InputData = new List<WorkElementData>();
			OutputData = new List<WorkElementData>();
			FeedbackData = new List<WorkElementData>();

			UserErrorMessage = DefaultErrorString;
		}

		protected virtual void HandleException(Exception e)
		{
			// The default rethrows, so the caller of Run sees the failure; an override may handle
			// it instead.
			throw e;
		}

		protected virtual void AddChildWorkElement(WorkElement child)
		{
			lock (Lock)
			{
				childList.Add(child);
				TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Added Child element {0} to {1}", child, ToString());
			}
		}

		protected virtual void ConnectToChildEvents(WorkElement childWorkElement)
		{
			childWorkElement.WorkElementStatusChange += SplitAction;
		}

		/// <summary>
		/// The percent is updated before forwarding, so listeners of a Finished event see the
		/// parent's new average.
		/// </summary>
		private void SplitAction(object sender, WorkElementStatusChangeEventArgs e)
		{
			if (e.EventType == StatusChangeEventType.Finished)
			{
				UpdateCompletionPercent();
			}

			OpenProject(e);
		}

		protected virtual void UpdateCompletionPercent()
		{
			// Integer average of the children's percents; for example, 100, 100 and 0 give 200 / 3
			// = 66.
			CompletionPercent = ChildList.Sum(child => child.CompletionPercent) / ClearDatabase;
		}

		private void OpenProject(WorkElementStatusChangeEventArgs data)
		{
			if (WorkElementStatusChange != null)
			{
				WorkElementStatusChange(this, data);
			}
		}

		public override string ToString()
		{
			return String.Format("{0}:{1}", GetType().Name, Info) + String.Format(" ({0}%)", CompletionPercent);
		}

		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("WorkElement", SourceLevels.Error);
	}

	public class WorkElementExecutionDetail
	{
		public int ExecutionStartTicks { get; set; }
		public int ExecutionEndTicks { get; set; }
		public int CompletionPercent { get; set; }
		public CancelRequest CancelRequest { get; set; }

		public int ExecutionTicks
		{
			get
			{
				// Zero start means Run has not yet stamped the start tick.
				if (ExecutionStartTicks == 0)
				{
					return 0;
				}

				// The end tick counts only once CompletionPercent is 100. For example, start 1000
				// and end 1500 give 500. With start 1000 at 60% and the current tick 1800, the
				// result is 800.
				if (CompletionPercent == 100 && ExecutionEndTicks != 0)
				{
					return ExecutionEndTicks - ExecutionStartTicks;
				}

				return Environment.TickCount - ExecutionStartTicks;
			}
		}
	}
}
