namespace PRIRORA.GUICommon
{
    /// <summary>
    /// A window whose display can change: it raises DisplayChanged when the resolution of the
    /// display it is on has changed (FrontPanelWindow raises it on WM_DISPLAYCHANGE).
    /// </summary>
    public interface ICanChangeDisplay
    {
        /// <summary>
        /// Raised when the display of the window has changed
        /// </summary>
        event System.EventHandler DisplayChanged;
    }
}
