namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Represents a stage in a sequential stage pipeline.
	/// </summary>
	public class ResourceTree
	{
		private readonly ProcessSerializer _progress;
		private readonly int _stageIndex;

		/// <summary>
		/// Registers a new stage during construction, so stage order follows creation order.
		/// </summary>
		public ResourceTree(ProcessSerializer progress, int weight = 1)
		{
			this._progress = progress;
			_stageIndex = this._progress.BuildQueue(weight);
		}

		/// <summary>
		/// Matches EventHandler&lt;PathDictionary&gt;, so it can subscribe to another pipeline's
		/// progress event.
		/// </summary>
		public void CloneServer(object sender, PathDictionary e)
		{
			_progress.ChangeToolbox(_stageIndex, e.PercentProgress);
		}

	}
}
