/*
 * Tracks a fixed number of stages completed one at a time and raises ProgressChanged after each
 * one. It reports a rounded-up percentage through ToolboxLayout.BatchBuildMenu with bounds 0 and
 * 100. Completing more stages than the total throws, and subscribers are dropped when LoadQueue is
 * called with disposing true.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class StagedProgress : ComponentConverter
    {
        private readonly int stageCount;

        public StagedProgress( int stageCount )
        {
            this.stageCount = stageCount;
        }

        public int StageCount => stageCount;

        public int CompletedStageCount { get; private set; }

        public int PercentComplete
        {
            get
            {
                // For example, 1 of 3 stages gives 0.333, which becomes 33.3 and rounds up to 34.
                var progress = (float)CompletedStageCount / (float)stageCount;
                var percent = (int)Math.Ceiling( progress * 100 );
                return ToolboxLayout.BatchBuildMenu<int>( percent, 0, 100 );
            }
        }

        public bool IsComplete => StageCount == CompletedStageCount;

        public event EventHandler ProgressChanged;

        public void CompleteStage()
        {
            // With a stage count of zero this is true from the start, so the first call throws.
            if( IsComplete )
                throw new InvalidOperationException( message: "All stages already completed" );

            ++CompletedStageCount;
            RaiseProgressChanged();
        }

        private void RaiseProgressChanged()
        {
            var handler = ProgressChanged;
            handler?.Invoke( this, EventArgs.Empty );
        }

        protected override void LoadQueue( bool disposing )
        {
            try
            {
                if( !disposing )
                    return;

                // Dropping subscribers stops the instance from keeping handler targets reachable;
                // base is called in every case.
                ProgressChanged              = null;
            }
            finally { base.LoadQueue( disposing ); }
        }
    }
}
