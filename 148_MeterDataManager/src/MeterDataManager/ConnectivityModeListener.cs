/*
 * Tracks the console's connectivity mode by binding an auto-event control to the per-console
 * ConnectivityMode network function and raising ConnectivityModeChanged whenever the control's
 * displayed value changes. The constructor binds at once if the assigner already exists, otherwise
 * it defers binding to the end-of-initialisation event. Readers take the mode from the
 * ConnectivityMode property after the event fires; until the first change arrives it holds the
 * enum's default value.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    internal class ConnectivityModeListener : Singleton<ConnectivityModeListener>
    {
        internal event EventHandler ConnectivityModeChanged;

        private ConnectivityMode currentConnectivityMode;
        public ConnectivityMode ConnectivityMode
        {
            get => currentConnectivityMode;
            private set => currentConnectivityMode = value;
        }

        public ConnectivityModeListener()
        {
            // The forwarder makes this listener before the program's assigner exists; the control
            // is then made and assigned once the program's initialisation has ended.
            if (Assigner.TheAssigner != null)
            {
                AssignConnectivityMode();
            }
            else
            {
                LifetimeManagement.OnEndInit += (sender, e) => AssignConnectivityMode();
            }
        }

        private void AssignConnectivityMode()
        {
            // Assigner for connectivity mode
            AutoEventAssignerControl connectivityMode = new("MeterDataManager.ConnectivityModeListener.ConnectivityMode", AssignerRegularity.PerConsole);

            connectivityMode.DisplayChanged += OnConnectivityModeDisplayChanged;

            // Binds the control to the per-console ConnectivityMode function located on the audio
            // server, so each new displayed value reaches OnConnectivityModeDisplayChanged.
            Assigner.TheAssigner.AssignById(connectivityMode, new NetworkFunctionId("ConnectivityMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
        }

        private void OnConnectivityModeDisplayChanged(object sender, ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<ConnectivityMode> connectivityModeEventValueArgs)
            {
                // The mode is stored before the event is raised so handlers that read
                // ConnectivityMode see the new value.
                ConnectivityMode = connectivityModeEventValueArgs.EnumValue;

                ConnectivityModeChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Any other argument type leaves the stored mode unchanged and raises no event.
                PriroraAssert.Fail($"Invalid args received: {e}");
            }
        }
    }
}
