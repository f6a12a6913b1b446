using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// One value of a path that the server confirms through an assigner control: StoredValue holds
    /// the value the control last displayed (its setter is the server's reply), SendValueToAssigner
    /// sends a new value through the control. The feedback (the console configuration's apply
    /// progress) hears of every send and, while it waits, of every reply. Written from its callers
    /// (253's PathInstanceViewModel, IValueStorageSendStatusFeedback).
    /// </summary>
    public class ValueStorage<T>
    {
        private readonly AssignerControl control;
        // The path's id (regularity and regular, e.g. "PerAux3"), kept for the debugger.
        private readonly string viewModelInstanceId;
        private readonly IValueStorageSendStatusFeedback feedback;
        private T storedValue;

        public ValueStorage(AssignerControl control, string viewModelInstanceId, IValueStorageSendStatusFeedback feedback)
        {
            this.control = control;
            this.viewModelInstanceId = viewModelInstanceId;
            this.feedback = feedback;
        }

        public T StoredValue
        {
            get { return storedValue; }
            set
            {
                storedValue = value;
                if (feedback != null && feedback.NeedToNotifyReply())
                {
                    feedback.NotifyReplyFromServer(this);
                }
            }
        }

        /// <summary>
        /// The feedback hears of the send before the control sends, so a reply that comes back at
        /// once finds the send counted.
        /// </summary>
        public void SendValueToAssigner(ValueEventArgs value)
        {
            if (feedback != null)
            {
                feedback.NotifySendToServer(this);
            }
            control.Send(value);
        }
    }
}
