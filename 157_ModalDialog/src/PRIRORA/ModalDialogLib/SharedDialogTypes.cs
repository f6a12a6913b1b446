using System;

namespace PRIRORA.ModalDialogLib
{
    #region Type defs
    public delegate void DialogResponse(DialogResponseData responseData);
    public delegate void DialogStatusChangeEventHandler(DisplayData displayData);
    #endregion

    #region Enum defs
    /// <summary>
    /// Modal Dialog Types. The types are ordered by display priority value.
    /// For example, the normal user prompt type displays over a progress type.
    /// 1. SurfaceLock
    /// 2. UserPrompt
    /// 3. Progress
    /// 
    /// </summary>
    public enum DialogType
    {
        /// <summary>
        /// Lowest priority, since it is the first value.
        /// </summary>
        PasswordChangePrompt,
        Progress, // Just a progress display
        UserPrompt, // A user prompt dialog that contains String Name, String Title, int buttonType fields
        PasswordPrompt, // A password prompt dialog that contains String Name, String Title
        SurfaceLock,
        /// <summary>
        /// Highest priority, since it is the last value.
        /// </summary>
        BlockingOperation,
    }
    public enum ResponseType
    {
        None, Ok, Cancel,
        Yes, No,
    }

    public enum UserPromptButtonType
    {
        None, Ok, Cancel, OkCancel, YesNo, YesNoCancel
    }
    public enum NetworkDisplayScope
    {
        LocalMachine,
        LocalNetworkGroup,
        SystemWide,
        IpAddressSpecific
    }
    #endregion
}
