using System;
using System.Runtime.Serialization;

namespace Project
{
    /// <summary>
    /// Represents settings for a work element;
    /// Private members are managed automatically so as to simplify the interface and
    /// provide data integrity
    /// </summary>
    [DataContract]
    public class ActivitySettingsServerLayout
    {
        /// <summary>
        /// These fields have no DataMember, so they are not serialized with the contract.
        /// </summary>
        private int executionStartTicks;
        private int executionEndTicks;
        private int completionPercent;
        private VectorScopeServerLayout cancelRequest;

        public ActivitySettingsServerLayout()
        {
        }

        /// <summary>
        /// Tick count at time when work element transitioned to executing state
        /// </summary>
        public int ExecutionStartTicks
        {
            get { return executionStartTicks; }
            set { executionStartTicks = value; }
        }

        /// <summary>
        /// Tick count at time when work element transitioned to completed state
        /// </summary>
        public int ExecutionEndTicks
        {
            get { return executionEndTicks; }
            set { executionEndTicks = value; }
        }

        /// <summary>
        /// Percentage (0 - 100) of work completed by work element
        /// </summary>
        public int CompletionPercent
        {
            get { return completionPercent; }
            set { completionPercent = value; }
        }

        /// <summary>
        /// Signal object for cancellation
        /// </summary>
        public VectorScopeServerLayout CancelRequest
        {
            get { return cancelRequest; }
            set { cancelRequest = value; }
        }

        /// <summary>
        /// Number of millisecs to work order completion
        /// </summary>
        public int PrintStub
        {
            get
            {
                // Zero start ticks means not started; TickCount wraps, so a real start at exactly
                // 0 also reads as not started.
                if (ExecutionStartTicks != 0)
                {
                    if (CompletionPercent == 100 && ExecutionEndTicks != 0)
                    {
                        // Elapsed time is frozen at completion: start 1000 and end 4500 give 3500
                        // ms.
                        return ExecutionEndTicks - ExecutionStartTicks;
                    }

                    // While running, elapsed time counts up to now; int subtraction still gives
                    // the right gap after TickCount wraps.
                    return Environment.TickCount - ExecutionStartTicks;
                }

                return 0; // User time = 0 if work element hasn't started
            }
        }
    }
}
