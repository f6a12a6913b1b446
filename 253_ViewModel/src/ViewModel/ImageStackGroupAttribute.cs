using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    /// <summary>
    /// I/O configuration delegate.
    /// </summary>
    /// <param name="portNumber">Port number.</param>
    internal delegate DeviceBulkIOPortViewModel ImageStackGroupAttribute(short portNumber);
}
