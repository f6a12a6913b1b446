/*
 * Forwards input for a per-scene filter display to subscribers: the base class calls Input, which
 * re-raises the value through InputCallback. The constructor fixes every display setting and
 * passes only name, regularity, regular and index, in that order, to the base.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.AudioServer.CueAutomation
{
    public class PerSceneFilterDisplayAssignerFunction : AssignerFunction
    {
        /********************************************************************************************************/

        // Called from Input method.
        public event EventHandler<SetSceneFilterValueEventArgs> InputCallback;

        /****************************************************************************************************/

        public PerSceneFilterDisplayAssignerFunction(string name, int regular, AssignerRegularity regularity, int index)
        : base(name, regularity, regular, index, DisplayAs.DisplayAsPerSceneFilter, null, InputValidity.InputValid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
        }

        /****************************************************************************************************/

        protected override void Input(ValueEventArgs e)
        {
            // The cast throws InvalidCastException unless e is SetSceneFilterValueEventArgs; with
            // no subscribers the input is silently dropped.
            InputCallback?.Invoke(this, (SetSceneFilterValueEventArgs)e);
        }
    }
}
