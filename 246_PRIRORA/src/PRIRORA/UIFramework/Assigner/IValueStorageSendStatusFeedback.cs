/*
 * Receives notice when a ValueStorage is sent to the server and when its reply arrives, and says
 * whether replies need reporting.
 */
using PRIRORA.NetworkTypes;
namespace PRIRORA.UIFramework.Assigner
{
    public interface IValueStorageSendStatusFeedback
    {
        void NotifySendToServer<T>(ValueStorage<T> vs);
        void NotifyReplyFromServer<T>(ValueStorage<T> vs);
        bool NeedToNotifyReply();
    }
}
