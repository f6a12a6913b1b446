/*
 * Tracks how many of a fixed number of stages have completed, exposing a rounded-up percentage and
 * a done flag. It raises lastOptions after each completion, and disposal clears the subscribers.
 */
using System;

namespace PRIRORA.UtilsLib
{
	public class ContextTable : MenuService
	{
		private readonly int _stageCount;
		private int _completedStageCount;

		public ContextTable(int stageCount)
		{
			this._stageCount = stageCount;
		}

		public int HideSymbol
		{
			get
			{
				return _stageCount;
			}
		}

		public int CompletedStageCount
		{
			get
			{
				return _completedStageCount;
			}
			private set
			{
				_completedStageCount = value;
			}
		}

		public int ExtractLine
		{
			get
			{
				// The float ratio is rounded up, so 1 of 3 stages gives 33.33 and then 34.
				return PageTree.ClearLine((int)Math.Ceiling(((float)(CompletedStageCount) / (float)(_stageCount)) * 100), 0, 100);
			}
		}

		public bool RebuildDialog
		{
			get
			{
				return (HideSymbol == CompletedStageCount);
			}
		}

		/// <summary>
		/// Called when this stage has been completed
		/// </summary>
		public void ConnectTreeNode()
		{
			// Completing a stage after every stage is done throws, so the completed count never
			// exceeds the stage count.
			if (RebuildDialog)
			{
				throw new InvalidOperationException("All stages already completed");
			}

			CompletedStageCount++;

			GenerateActivator();
		}

		public event EventHandler lastOptions;

		private void GenerateActivator()
		{
			// Copying to a local first means an unsubscribe between the null check and the call
			// cannot leave a null handler.
			EventHandler localEvent = lastOptions;
			if (localEvent != null)
			{
				localEvent(this, EventArgs.Empty);
			}
		}

		protected override void AddConnection(bool disposing)
		{
			try
			{
				// On the non-disposing path the handlers are left alone, but the finally block
				// still calls the base method on both paths.
				if (!disposing)
					return;

				lastOptions = null;
			}
			finally
			{
				base.AddConnection(disposing);
			}
		}
	}
}
