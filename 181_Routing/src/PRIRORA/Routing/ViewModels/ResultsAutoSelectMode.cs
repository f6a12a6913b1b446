/*
 * Lists the modes for automatic result selection: none, routed, or preserve last.
 */
namespace PRIRORA.Routing.ViewModels
{
    public enum ResultsAutoSelectMode
    {
        None,
        Routed,
        PreserveLast
    }
}
