using PRIRORA.SolraLor;


namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Implemented by components that respond when DSP routes are renamed.
  /// </summary>
  public interface IHandlesDspRouteNameChanges
  {
    /// <param name="renamedDspRoute">An array of <see cref="Address"/>es to search for in any other <see cref="IHandlesDspRouteNameChanges"/>s.</param>
    void HandleDspRouteNameChanges(Address[] renamedDspRoute);
  }
}
