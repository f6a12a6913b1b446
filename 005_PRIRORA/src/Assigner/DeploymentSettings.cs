/*
 * Turns generic values arriving as switch-style function input into a typed settings notification.
 * Input ignores any argument that is not a GenericValueEventArgs, and otherwise casts its Value to
 * TYPE and raises LoadSettings for the subscribers.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

/****************************************************************************
* 
* Buffer for deployment settings
* 
****************************************************************************/
namespace PRIRORA.AssignerLib {
    class DeploymentSettings<TYPE> : AssignerFunction {
        public DeploymentSettings(string name, int regular, AssignerRegularity regularity, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid,
                   OutputValidity.OutputValid) {
        }

        public event Action<TYPE> LoadSettings;

        protected internal override void Input(ValueEventArgs e) {
            if (e is GenericValueEventArgs genericEvent) {
                // The cast throws InvalidCastException if the value is not a TYPE; with no
                // subscribers nothing happens.
                LoadSettings?.Invoke((TYPE)genericEvent.Value);
            }
        }
    }
}
