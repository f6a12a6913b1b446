/*
 * Tracks a host-shared connectivity mode. The constructor registers a named, host-persistent
 * control with the assigner. Each change notification that carries a ConnectivityMode enum updates
 * the ConnectivityMode property and then raises firstVariableAndcurrentKeywords.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    internal class TemplateServiceActivityQueue : Singleton<TemplateServiceActivityQueue>
    {
        /* We subscribe to the connectivity mode variable.
         */
        public TemplateServiceActivityQueue()
        {
            string name = "MeterDataManager.ConnectivityModeListener.ConnectivityMode";
            AutoEventAssignerControl connectivityModeVariable = new AutoEventAssignerControl(name, AssignerRegularity.HostPersistent);
            connectivityModeVariable.DisplayChanged += OnConnectivityModeChanged;
            // The handler is attached before AssignById, so any DisplayChanged raised by the
            // assignment itself still reaches OnConnectivityModeChanged.
            Assigner.TheAssigner.AssignById(connectivityModeVariable, new NetworkFunctionId("ConnectivityMode", AssignerRegularity.Shared, 0, 0, AssignerFunctionLocation.Host));
        }

        /// <summary>
        /// Will be called when ConnectivityMode variable is set.
        /// </summary>
        internal event EventHandler? firstVariableAndcurrentKeywords;

        public ConnectivityMode ConnectivityMode { get; private set; }

        private void OnConnectivityModeChanged(object sender, ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<ConnectivityMode> enumValueEventArgs)
            {
                // The property is stored before the event fires, so handlers that read
                // ConnectivityMode see the new value; until the first valid notification it holds
                // the enum's default.
                ConnectivityMode = enumValueEventArgs.EnumValue;
                firstVariableAndcurrentKeywords?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Any other argument type leaves ConnectivityMode unchanged and raises no event.
                PriroraAssert.Fail($"Invalid args received: {e}");
            }
        }
    }
}
