/*
 * Publishes a per-console integer named after the given function plus ".SelectedIndex", as output
 * only: its input is marked invalid and Input discards anything received.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace GraphicsAssigner
{
    /// <summary>
    /// Writes SelectedIndex for the SoftKeyFunctionMenu
    /// </summary>
    class StubQueueEditorSerializer : AssignerFunction
    {
        /// <param name="functionName"></param>
        public StubQueueEditorSerializer(string functionName)
            : base(functionName + ".SelectedIndex", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsInt, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Orange, true)
        {
        }

        public int SearchMenu
        {
            // Write-only: each assignment is sent to displays at once, even when the value
            // repeats.
            set { SendToDisplays(new IntValueEventArgs(value)); }
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
