/*
 * Delegate type that returns the bulk IO port view model for a port number.
 */
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    internal delegate DeviceBulkIOPortViewModel DeploymentSerializerMemoryResolver(short portNumber);
}
