/*
 * Declares an internal delegate that returns a DeviceBulkIOPortViewModel for a short port number.
 */
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    internal delegate DeviceBulkIOPortViewModel GroupAttributeToolbarProvider(
        short portNumber);
}
