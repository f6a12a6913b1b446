namespace HidLibrary
{
    /// <summary>
    /// How a device handle is opened. Each value is the CreateFile flag it stands for.
    /// </summary>
    public enum DeviceMode
    {
        NonOverlapped = 0
    }
}
