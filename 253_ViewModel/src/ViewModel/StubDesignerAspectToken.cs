namespace ViewModel
{
    using PRIRORA.ViewModel.IO;

    /// <summary>Represents a method that gives the <see cref="PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel"/>
    /// for a port number.</summary>
    /// <param name="portNumber">The number of the port.</param>
    /// <returns>The <see cref="PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel"/> for the port.</returns>
    internal delegate DeviceBulkIOPortViewModel StubDesignerAspectToken(short portNumber);
}
