namespace HidLibrary
{
    /// <summary>
    /// What a HidDeviceMonitor tells its owner: the device opened, each input report it read, a
    /// read or open that failed (after which the monitor reads no more), and the device closed.
    /// The calls come on the monitor's read thread or on the thread that opens or closes it.
    /// </summary>
    public interface IHidReportCallback
    {
        void OnReport(HidDeviceData report);

        void OnError(string error);

        void OnOpen();

        void OnClose();
    }
}
