using PRIRORA.NetworkTypes.IODevice.StageBox;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// The D3232 stage box: a daisy-chainable stage box of inputs and outputs, named as a whole.
    /// </summary>
    public class D3232ViewModel : StageBoxViewModel
    {
        public D3232ViewModel(IHostsDevices devicesHost, D3232Settings settings)
            : base(devicesHost, settings, "I/O")
        {
        }
    }
}
