/*
 * Counts completed stages out of a fixed total set at construction, raising nameCollection after
 * each one and exposing progress as a rounded-up percentage.
 */
namespace PRIRORA.UtilsLib
{
    using System;

    public class QueueLoader : PackageService
    {
        private readonly int stageCount;
        private int completedStageCount;
        public QueueLoader(int stageCount)
        {
            this.stageCount = stageCount;
        }

        public event EventHandler nameCollection;

        public int RemoveRegistry
        {
            get
            {
                return stageCount;
            }
        }

        public int CompletedStageCount
        {
            get
            {
                return completedStageCount;
            }
            private set
            {
                completedStageCount = value;
            }
        }

        public int SaveGroup
        {
            get
            {
                // Rounds up, so 1 of 3 stages gives 33.33 and reports 34.
                return PackageTable.LoadCommand<int>((int)Math.Ceiling((CompletedStageCount / (float)stageCount) * 100f), 0, 100);
            }
        }

        public bool FormatActivator
        {
            get
            {
                return RemoveRegistry == CompletedStageCount;
            }
        }

        public void SortBitmap()
        {
            // This check keeps CompletedStageCount from passing the total; with a total of 0 the
            // first call already throws.
            if (FormatActivator)
            {
                throw new InvalidOperationException("All stages already completed");
            }

            CompletedStageCount += 1;
            OnStageCompleted();
        }

        private void OnStageCompleted()
        {
            // Copying to a local keeps a concurrent unsubscribe from leaving null between the
            // check and the call.
            EventHandler handler = nameCollection;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void RegisterEmulator(bool disposing)
        {
            try
            {
                // Subscribers are dropped only on explicit disposal, and the finally block runs
                // the base cleanup either way.
                if (!disposing)
                {
                    return;
                }
                nameCollection = null;
            }
            finally
            {
                base.RegisterEmulator(disposing);
            }
        }
    }
}
