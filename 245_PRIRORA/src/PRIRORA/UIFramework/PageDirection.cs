namespace PRIRORA.UIFramework
{
    /// <summary>
    /// Describes a direction for paging using arrow buttons on the UI.
    /// </summary>
    public enum PageDirection
    {
        Up,
        Down,
        Left,
        Right,
        /// <summary>
        /// Diagonal members let a single arrow page along both axes at once.
        /// </summary>
        UpLeft,
        UpRight,
        DownLeft,
        DownRight
    }
}
