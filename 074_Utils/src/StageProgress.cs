/*
 * Counts completed stages out of a fixed total, reports a percentage and raises ProgressChanged
 * after each stage. When DetachMenuItem runs with disposing true, it drops all subscribers before
 * calling the base.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class StageProgress : MemoryHelper
    {
        private readonly int stageCount;
        private int completedStageCount;

        public StageProgress(int stageCount) {
            this.stageCount = stageCount;
        }

        public int StageCount => stageCount;

        public int CompletedStageCount {
            get => completedStageCount;
            private set => completedStageCount = value;
        }

        /// <summary>
        /// Rounded up, so 1 of 3 stages gives ceil(33.33) = 34; the result is passed to Clamp with
        /// bounds 0 and 100.
        /// </summary>
        public int PercentComplete => ComparableExtensions.Clamp(
            (int)Math.Ceiling((float)CompletedStageCount / stageCount * 100), 0, 100);

        public bool IsCompleted => StageCount == CompletedStageCount;

        public void CompleteStage() {
            // The count stops at StageCount; any call after the last stage is completed throws.
            if (IsCompleted) {
                throw new InvalidOperationException("All stages already completed");
            }

            CompletedStageCount++;
            OnProgressChanged();
        }

        public event EventHandler ProgressChanged;

        private void OnProgressChanged() {
            ProgressChanged?.Invoke(this, System.EventArgs.Empty);
        }

        protected override void DetachMenuItem(bool disposing) {
            try {
                if (!disposing)
                    return;

                // Clearing the field releases the references to subscribers; the finally block
                // makes sure the base call runs on every path, including the early return.
                ProgressChanged = null;

            } finally {
                base.DetachMenuItem(disposing);
            }
        }
    }
}
