namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IHasRensaviaChannels
  {
    /// <summary>
    /// Implemented by view models that expose RENSAVIA channels.
    /// </summary>
    IRensaviaChannelsVm RensaviaChannels { get; }
  }
}
