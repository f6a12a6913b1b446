using PRIRORA.Remote.Touchscreen.Model.Routing;

namespace PRIRORA.FrontPanel.Data.MelleNor
{
    /// <summary>
    /// These values are used with <see cref="RoutingViewMode.Page"/> and for scrolling in ports
    /// </summary>
    public enum PageDirection
    {
        /// <summary>
        /// Members have no explicit values, so reordering them changes their underlying numbers.
        /// </summary>
        Up,
        Down,
        Left, 
        Right
    }
}
