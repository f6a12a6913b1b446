using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The network settings of the OSC devices that its function displays; the setup pages build
    /// their device lists from each display.
    /// </summary>
    public class OscDevicesIpSettingsAssignerControlViewModel : AssignerControlViewModel
    {
        public event EventHandler<OscDevicesIpSettingsValueEventArgs> DisplayChanged;

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is OscDevicesIpSettingsValueEventArgs ipSettings)
                DisplayChanged?.Invoke(this, ipSettings);
        }
    }
}
