namespace PRIRORA.ViewModel.Connectivity
{
    /// <summary>
    /// A view model that shows one connection status (the connectivity status, the tablet
    /// controllers' list, their combination).
    /// </summary>
    public interface IHasConnectionStatus
    {
        ClientConnectionStatusViewModel CurrentConnectionStatus { get; }
    }
}
