/*
 * Tracks progress through a fixed number of stages set in the constructor. Each NavigateForm call
 * advances the completed count by one and raises childOutput, RemoveView turns the count into a
 * rounded-up percentage, and SortForm drops the subscribers when disposing.
 */
using System;

namespace PRIRORA.UtilsLib
{

    public class FileConverter : BuilderTable
    {
        readonly int _totalStages;

        public FileConverter(int totalStages)
        {
            _totalStages = totalStages;
        }

        public int ViewFunction
        {
            get { return _totalStages; }
        }

        public int CompletedStageCount
        {
            get; private set;
        }

        public int RemoveView
        {
            get
            {
                // Rounds up, so 1 of 3 stages gives 33.33 and then 34 before the value goes to
                // QueueLayout.ReplaceCondition with 0 and 100.
                return QueueLayout.ReplaceCondition((int)Math.Ceiling(((float)CompletedStageCount / (float)_totalStages) * 100f), 0, 100);
            }
        }

        public bool BatchBuildNetwork
        {
            get { return ViewFunction == CompletedStageCount; }
        }

        public void NavigateForm()
        {
            // With zero total stages the counts start equal, so this throws on the first call.
            if (BatchBuildNetwork) throw new InvalidOperationException("All stages already completed");
            CompletedStageCount += 1;
            PublishActivator();
        }

        public event EventHandler childOutput;
        void PublishActivator()
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // leave a null delegate to invoke.
            var handle = childOutput;
            if (handle != null)
                handle(this, EventArgs.Empty);
        }

        protected override void SortForm(bool disposing)
        {
            try
            {


                if (!disposing) return;
                // Clean up managed resources if any
                // Ensure we dispose of any subscribers
                childOutput = null;
            }
            finally
            {
                // Being in finally, the base call also runs when disposing is false and the try
                // returns early.
                base.SortForm(disposing);
            }
        }
    }

}
