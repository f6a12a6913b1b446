/*
 * Picks the window a status message view model appears in. Persistence is checked first, then the
 * message's event argument type.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.StatusMessage
{
    public static class StatusMessageItemViewModelEx
    {
        #region Public Methods

        public static MsgDisplayType GetMessageDisplayType(this StatusMessageItemViewModel vm)
        {
            // Persistence wins over type, so a persistent error still goes to the persistent
            // window. Unmatched types fall through to the plain message window.
            if (vm.IsPersistent)
                return MsgDisplayType.PersistentMessageWindow;
            if (vm.MessageType == typeof(ErrorMsgEventArgs))
                return MsgDisplayType.ErrorMessageWindow;
            if (vm.MessageType == typeof(WarningMsgEventArgs))
                return MsgDisplayType.WarningMessageWindow;
            if (vm.MessageType == typeof(DebugMsgEventArgs))
                return MsgDisplayType.DebugMessageWindow;

            return MsgDisplayType.MessageWindow;
        }

        #endregion Public Methods
    }
}
