namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Interface used for popups contained in the DisplayUtils.dll 
    /// </summary>
    public interface IInterCancellingPopup
    {
        /// <summary>
        /// Open and Close are the only members, so the host can show or dismiss any popup without
        /// knowing its type.
        /// </summary>
        void Open();
        void Close();
    }
}
