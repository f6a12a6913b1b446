/*
 * Declares a factory that makes a bulk IO port view model from a port number.
 */
namespace ViewModel
{
    internal delegate PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel DeviceBulkIOPortViewModelFactory(short portNumber);
}
