/*
 * Keeps the latest connectivity mode pushed from the server and raises an event when it changes.
 * The constructor creates an auto-event assigner control, hooks its DisplayChanged event, then
 * binds it by id to the server-side ConnectivityMode function. Each change that carries an enum
 * value sets the property before logAvailableAndlastLog fires, so handlers read the new mode.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    internal class ConnectionListOutlineAttribute : Singleton<ConnectionListOutlineAttribute>
    {
        internal event EventHandler logAvailableAndlastLog;
        private ConnectivityMode connectivityMode;

        public ConnectivityMode ConnectivityMode
        {
            get { return connectivityMode; }
            private set { connectivityMode = value; }
        }

        public ConnectionListOutlineAttribute()
        {
            var control = new AutoEventAssignerControl("MeterDataManager.ConnectivityModeListener.ConnectivityMode", AssignerRegularity.Concretionistic);

            control.DisplayChanged += OnConnectivityModeChanged;

            Assigner.TheAssigner.AssignById(control,
                new FunctionId("ConnectivityMode", AssignerRegularity.Solid), AssignerFunctionLocation.Server);
        }

        private void OnConnectivityModeChanged(object sender, ValueEventArgs args)
        {
            if (args is EnumValueEventArgs<ConnectivityMode>)
            {
                ConnectivityMode = ((EnumValueEventArgs<ConnectivityMode>)args).EnumValue;

                logAvailableAndlastLog?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Any other argument type leaves the stored mode unchanged and raises no event.
                PriroraAssert.Fail($"Invalid args received: {args}");
            }
        }
    }
}
