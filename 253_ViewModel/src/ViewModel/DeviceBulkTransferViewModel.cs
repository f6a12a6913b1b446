/*
 * Declares a delegate type that maps a short port number to a bulk IO port view model.
 */
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
	internal delegate DeviceBulkIOPortViewModel DeviceBulkIOPortViewModelProvider( short portNumber );
}
