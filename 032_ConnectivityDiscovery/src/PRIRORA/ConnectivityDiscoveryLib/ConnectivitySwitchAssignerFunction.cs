/*
 * Builds a boolean front-panel switch assigner that starts with its LED off and red, its input
 * marked invalid and its output valid. It hands each switch event to a callback given at
 * construction. Input drops any value that is not SwitchValueEventArgs, and a null callback turns
 * every input into a no-op.
 */
using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkTypes;
using System;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.NetworkClientManagerLib;


namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ConnectivitySwitchAssignerFunction : AssignerFunction
    {
        public ConnectivitySwitchAssignerFunction(string name, AssignerRegularity regularity,
                                     int regular, int index,Action<SwitchValueEventArgs> connectivitySwitchAction)
            : base(name, regularity, regular, index,
                   DisplayAs.DisplayAsBool, LedValueEventArgs.Off, InputValidity.InputInvalid,
                   OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            this.connectivitySwitchAction = connectivitySwitchAction;
        }


        protected override void Input(ValueEventArgs e)
        {
            // The as cast yields null for other event types, so those never reach the callback.
            SwitchValueEventArgs reader = e as SwitchValueEventArgs;
            if (reader != null)
            {
                connectivitySwitchAction?.Invoke(reader);
            }
        }


        private readonly Action<SwitchValueEventArgs> connectivitySwitchAction;
    }
}
