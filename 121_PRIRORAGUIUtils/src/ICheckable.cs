namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// An interface for items that can be checked or unchecked.
    /// </summary>
    public interface ICheckable
    {
        /// <summary>
        /// Implementations that are bound to check boxes usually raise change notification on this.
        /// </summary>
        bool Checked { get; set; }
    }
}
