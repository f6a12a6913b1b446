/*
 * Publishes an integer under the UI group's name plus ".SelectedIndex" for each console. Values
 * are pushed to displays only through the write-only property.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class ProcessEditorConditionInfo : AssignerFunction
    {
        public ProcessEditorConditionInfo(string uiGroupName) :
            base(uiGroupName + ".SelectedIndex", AssignerRegularity.PerConsole, 0, 0,
            DisplayAs.DisplayAsInt,
            null,
            InputValidity.InputValidUnknown,
            OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet)
        {
        }

        public int JoinToolboxAndDisconnectNetwork
        {
            set
            {
                // ConfigInvokerConditionInfo sets this to the selected entry's item offset.
                SendToDisplays(new IntValueEventArgs(value));
            }
        }

        /// <summary>
        /// Input is ignored, so this function only sends output.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
