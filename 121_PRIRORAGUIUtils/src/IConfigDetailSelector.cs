namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// An interface for a view-model that scrolls through and selects configuration details.
    /// </summary>
    public interface IConfigDetailSelector
    {
        /// <summary>
        /// Scrolls one step; true moves up.
        /// </summary>
        void Scroll(bool up);

        void Scroll(int position);

        /// <summary>
        /// Selects the detail at the current scroll position.
        /// </summary>
        void Select();
    }
}
