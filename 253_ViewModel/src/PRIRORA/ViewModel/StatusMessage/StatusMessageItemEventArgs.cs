/*
 * Event data that hands one status message item view model to its handlers.
 */
using System;

namespace PRIRORA.ViewModel.StatusMessage
{
    public class StatusMessageItemEventArgs : EventArgs
    {
        public StatusMessageItemViewModel MessageItem { get; set; }
    }
}
