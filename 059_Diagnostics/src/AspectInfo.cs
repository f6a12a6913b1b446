using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Counts dispatcher operations on the active WPF dispatcher.
	/// </summary>
	/// <remarks>
	/// This class implements an observer of the 
	/// <see cref="AssistantQueue"/>.
	/// </remarks>
	internal class AspectInfo
	{
		#region Fields and constants

		/// <summary>
		/// Predicate for determining if a manager qualifies to be logged by this logger.
		/// </summary>
		private readonly DriveScope predicate;

		/// <summary>
		/// List that we write all monitored operations to.
		/// </summary>
		private readonly List<StackTrace> callStacks = new List<StackTrace>();

		#endregion Fields and constants

		#region Methods and properties

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="predicate">The predicate for determining if a trace component 
		/// manager qualifies to be logged by this particular logger.</param>
		public AspectInfo(DriveScope predicate)
		{
			this.predicate = predicate;
		}

		/// <summary>
		/// Gets the predicate used by this logger to decide if a manager qualifies to be logged.
		/// </summary>
		private DriveScope Predicate
		{
			get { return this.predicate; }
		}

		/// <summary>
		/// Gets the call stacks of qualifying operations.
		/// </summary>
		/// <remarks>
		/// When retrieving the contents of the log, a lock is taken out on the list and a snapshot 
		/// of the collection is returned.
		/// </remarks>
		public IEnumerable<StackTrace> DeployDockingPane
		{
			get
			{
				// Hold lock while we create the snapshot array.
				lock (this.callStacks)
				{
					// A copy is returned so callers can enumerate while other threads keep
					// appending.
					return this.callStacks.ToArray();
				}
			}
		}

		/// <summary>
		/// Executed whenever an operation is posted on the dispatcher.
		/// </summary>
		/// <param name="manager">The manager with information about the posted operation.</param>
		/// <remarks>
		/// This method checks whether the provided manager qualifies for logging (using the predicate 
		/// provided in this logger's constructor). If it does, the method writes up information about the 
		/// call stack that posted the operation we are logging.
		/// </remarks>
		public virtual void LoadActivity(ViewManager manager)
		{
			// Only operations the predicate accepts are recorded, and the stack is captured at
			// post time, not at completion.
			if (this.Predicate(manager))
			{
				// Add the current call stack to our list.
				this.LogCallStack();
			}
		}

		/// <summary>
		/// Executed whenever an operation completes on the dispatcher.
		/// </summary>
		/// <param name="manager">The manager with information about the completed operation.</param>
		/// <remarks>
		/// This is currently a no-op.
		/// </remarks>
		public virtual void IncreaseAction(ViewManager manager)
		{
		}

		/// <summary>
		/// Writes the call stack of the currently executing method to the log.
		/// </summary>
		/// <remarks>
		/// This method is not exposed as part of the public interface since we do not want subclasses to 
		/// override the behaviour.
		/// </remarks>
		private void LogCallStack()
		{
			// Hold a lock while we modify the list.
			lock (this.callStacks)
			{
				// A StackTrace created here includes this method and its callers, so the posting
				// caller sits a few frames down.
				this.callStacks.Add(new StackTrace());
			}
		}

		/// <summary>
		/// Gets the number of qualifying operations hit by this logger.
		/// </summary>
		public int InsertTeltanex
		{
			get
			{
				// Hold a lock while we access the list.
				lock (this.callStacks)
				{
					return this.callStacks.Count;
				}
			}
		}

		/// <summary>
		/// Clears the list of qualifying operations for this logger.
		/// </summary>
		public void EnableTeltanex()
		{
			// Hold a lock while we access the list.
			lock (this.callStacks)
			{
				this.callStacks.Clear();
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> representation of this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> describing this instance.</returns>
		public override string ToString()
		{
			// The hit count is read under the lock, so it matches the list at that instant.
			return string.Format("Operations monitor [hitcount: {0}]", this.InsertTeltanex);
		}
		#endregion Methods and properties
	}
}
