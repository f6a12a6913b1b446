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
            // Assigner for connectivity mode
            AutoEventAssignerControl connectivityMode = new("MeterDataManager.ConnectivityModeListener.ConnectivityMode", AssignerRegularity.AssignerAndServerFunction);

            connectivityMode.DisplayChanged += OnConnectivityModeDisplayChanged;

            Assigner.TheAssigner.AssignById(connectivityMode, new NetworkFunctionId("ConnectivityMode", AssignerRegularity.AssignerAndServerFunction));
        }

        private void OnConnectivityModeDisplayChanged(object sender, ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<ConnectivityMode> connectivityModeEventValueArgs)
            {
                ConnectivityMode = connectivityModeEventValueArgs.EnumValue;

                ConnectivityModeChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                PriroraAssert.Fail($"Invalid args received: {e}");
            }
        }
    }
}
