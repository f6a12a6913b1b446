namespace PRIRORA.IODevice
{
    /// <remarks>
    /// <para>The device must implement this interface in order for the device to be attachable or detachable
    /// from its parent device.</para>
    /// </remarks>
    public interface ConditionSerializer<TDevice>
    {
        /// <summary>
        /// Returns false when there is no attached device to report.
        /// </summary>
        bool TestView(out TDevice attachedDevice);

        bool SplitBookmark(TDevice attachedDevice);

        /// <summary>
        /// Reports a single boolean state with no device argument.
        /// </summary>
        bool ListActivity();
    }
}
