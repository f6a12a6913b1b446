using PRIRORA.ViewModel.IO;
using System;

namespace ViewModel
{

    /// <summary>
    /// Delegate for the XmlFileManagerStubLoader.
    /// </summary>
    /// <remarks> This delegate describes XmlFileManagerStubLoader
    /// that returns the view model of the port with the given number.</remarks>
    /// <seealso cref="PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel"/>
    /// <param name="portNumber"> short value representing the port number.</param>
    internal delegate DeviceBulkIOPortViewModel XmlFileManagerStubLoader(short portNumber);
}
