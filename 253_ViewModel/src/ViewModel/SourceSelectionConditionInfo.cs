/*
 * Declares a delegate type for looking up a port view model.
 */
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    /// <summary>
    /// Any target method takes a short port number and returns a DeviceBulkIOPortViewModel.
    /// </summary>
    internal delegate DeviceBulkIOPortViewModel QueueContextConditionInfo(short portNumber);
}
