using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// The connection status of every adapter that its function ("AdaptersConnectionStatusList")
    /// displays. When it keeps a status list, it holds one LED per adapter identifier (the same LED
    /// for an identifier from one display to the next) and sets it from each display.
    /// </summary>
    public class NetworkAdaptersConnectionStatusAssignerControlViewModel : AssignerControlViewModel
    {
        private readonly bool keepStatusList;

        private List<ConnectivityLedControlExtendedViewModel> connectionStatusList;

        public NetworkAdaptersConnectionStatusAssignerControlViewModel(bool keepStatusList)
        {
            this.keepStatusList = keepStatusList;
        }

        /// <summary>Raised with each displayed status list, after the LEDs are set.</summary>
        public event EventHandler<ValueEventArgs> ConnectionStatusListChanged;

        /// <summary>One LED per adapter; null until a status list is displayed, or when none is kept.</summary>
        public IReadOnlyList<ConnectivityLedControlExtendedViewModel> ConnectionStatusList
        {
            get { return connectionStatusList; }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (!(valueEventArgs is AdaptersConnectionStatusListValueEventArgs statusArgs))
                return;
            if (keepStatusList)
            {
                var leds = new List<ConnectivityLedControlExtendedViewModel>();
                foreach (var adapterStatus in statusArgs.AdaptersConnectionStatus)
                {
                    var led = connectionStatusList?.FirstOrDefault(x => x.AssignerUniqueIdentifier == adapterStatus.AdapterUniqueIdentifier)
                              ?? new ConnectivityLedControlExtendedViewModel(adapterStatus.AdapterUniqueIdentifier);
                    if (adapterStatus.LedValue != null)
                        led.UpdateLedSettings(adapterStatus.LedValue.MainColour, adapterStatus.LedValue.LedStatus);
                    leds.Add(led);
                }
                connectionStatusList = leds;
                OnPropertyChanged(nameof(ConnectionStatusList));
            }
            ConnectionStatusListChanged?.Invoke(this, statusArgs);
        }
    }
}
