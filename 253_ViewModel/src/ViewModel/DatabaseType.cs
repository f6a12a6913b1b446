/*
 * Callback type that maps a short port number to a bulk I/O port view model.
 */
namespace ViewModel
{
    internal delegate PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel DatabaseTypeViewOptions(short portNumber);
}
