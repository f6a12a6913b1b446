namespace PRIRORA.UtilsLib
{
    using System;

    /// <summary>
    /// Tracks activity progress, expressed as: stages (of differing lengths). Stage-weighted progress.
    /// Example: 
    /// 1) progress = currentStage / stages
    /// 2) percent = progress * 100
    /// 
    /// e.g. stages = 6
    /// currentStage = 3
    /// 
    /// progress = 3 / 6 = 50%
    /// 
    /// percent = 0.5 * 100 = 50
    /// 
    /// </summary>
    public class PageOptions : ConditionResolver
    {
        /// <summary>
        /// Fixed at construction. With zero stages SplitPlugin is true from the start, so the first
        /// AddEditor call throws.
        /// </summary>
        private readonly int totalStages;
        private int completedStages;

        public PageOptions(int totalStages)
        {
            this.totalStages = totalStages;
        }

        /// <summary>
        /// Gets the total number of stages.
        /// </summary>
        /// <value>The total number of stages.</value>
        public int NavigateTemplate
        {
            get { return totalStages; }
        }
        /// <summary>
        /// Gets the current stage.
        /// </summary>
        /// <value>The current stage.</value>
        public int CompletedStageCount
        {
            get { return completedStages; }
            private set { completedStages = value; }
        }

        /// <summary>
        /// Gets a percentage of activity progression.
        /// </summary>
        public int ReduceCommand
        {
            // The float cast avoids integer division, which would read 0 until every stage is
            // done. Ceiling rounds up: 1 of 3 stages gives 33.33, reported as 34 before the 0 and
            // 100 bounds are applied.
            get { return DiskLayout.ProcessVector((int)Math.Ceiling((float)CompletedStageCount / totalStages * 100), 0, 100); }
        }

        /// <summary>
        /// Gets a value indicating whether all stages are completed.
        /// </summary>
        /// <value><c>true</c> if all are stages completed; otherwise, <c>false</c>.</value>
        public bool SplitPlugin
        {
            // Equality is enough because AddEditor never lets the count pass the total.
            get { return NavigateTemplate == CompletedStageCount; }
        }

        /// <summary>
        /// Increments the <see cref="CompletedStageCount"/>. Raises the <see cref="filterInitialized"/> event.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public void AddEditor()
        {
            // The check comes before the increment, so CompletedStageCount never exceeds the
            // total.
            if (SplitPlugin)
                throw new InvalidOperationException("All stages already completed");

            CompletedStageCount++;

            // Raised after the increment, so handlers read the new count and percentage.
            OnStageCompleted();
        }

        /// <summary>
        /// Occurs when a stage is completed.
        /// </summary>
        public event EventHandler filterInitialized;

        /// <summary>
        /// Raises the <see cref="filterInitialized"/> event.
        /// </summary>
        private void OnStageCompleted()
        {
            // Copying to a local means an unsubscribe on another thread between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = filterInitialized;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Removes the event subscribers when disposing.
        /// </summary>
        /// <param name="disposing">Whether managed resources are being released.</param>
        protected override void CloneComponent(bool disposing)
        {
            // The finally block makes base disposal run even if clearing the event throws.
            try
            {
                // On the finalizer path (disposing false) managed fields are left alone.
                if (!disposing) return;
                filterInitialized = null;
            }
            finally
            {
                base.CloneComponent(disposing);
            }
        }
    }
}
