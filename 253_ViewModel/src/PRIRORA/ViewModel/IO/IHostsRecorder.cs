namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// A view model that hosts a recorder (a MADI device, a recorder host): the recorder is named
    /// after it.
    /// </summary>
    public interface IHostsRecorder
    {
        NameViewModel Name { get; }
    }
}
