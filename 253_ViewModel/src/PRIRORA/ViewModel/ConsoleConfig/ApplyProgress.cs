using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The progress of a console configuration apply: the path values' storages report each value
    /// they send and, while some are unanswered, each reply; every report raises MeasureProgress,
    /// complete once no sent value waits for its reply. Written from its callers
    /// (ConsoleConfigurationViewModel, ConsoleConfigBackingData, 193's LiveConsoleConfigViewModel).
    /// </summary>
    public class ApplyProgress : IValueStorageSendStatusFeedback
    {
        private readonly object sync = new object();
        private readonly HashSet<object> awaitingReply = new HashSet<object>();

        public event EventHandler<ApplyProgressEventArgs> MeasureProgress;

        public void NotifySendToServer<T>(ValueStorage<T> vs)
        {
            lock (sync)
            {
                awaitingReply.Add(vs);
            }
            OnMeasureProgress(false);
        }

        public void NotifyReplyFromServer<T>(ValueStorage<T> vs)
        {
            bool complete;
            lock (sync)
            {
                // A reply of a storage that sent nothing (another path's display) is no progress.
                if (!awaitingReply.Remove(vs))
                {
                    return;
                }
                complete = awaitingReply.Count == 0;
            }
            OnMeasureProgress(complete);
        }

        public bool NeedToNotifyReply()
        {
            lock (sync)
            {
                return awaitingReply.Count > 0;
            }
        }

        private void OnMeasureProgress(bool complete)
        {
            EventHandler<ApplyProgressEventArgs> handler = MeasureProgress;
            if (handler != null)
            {
                handler(this, new ApplyProgressEventArgs(complete));
            }
        }
    }
}
