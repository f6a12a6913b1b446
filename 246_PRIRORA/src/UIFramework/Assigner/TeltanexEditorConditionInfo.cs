/*
 * Value type carrying update status (running flag, progress percentage, message), set only through
 * the constructor since the setters are private.
 */
namespace UIFramework.Assigner
{
	internal struct TeltanexEditorConditionInfo
	{
		public TeltanexEditorConditionInfo(bool activeManager, int wrapperSet, string outputDisposed)
			: this()
		{
			UpdateInProgress = activeManager;
			ProgressPercentage = wrapperSet;
			Message = outputDisposed;
		}

		public bool UpdateInProgress { get { return activeManager; } private set { activeManager = value; } }
		public int ProgressPercentage { get { return wrapperSet; } private set { wrapperSet = value; } }
		public string Message { get { return outputDisposed; } private set { outputDisposed = value; } }

		private bool activeManager;
		private int wrapperSet;
		private string outputDisposed;
	}
}
