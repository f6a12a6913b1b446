/*
 * Acts as the assigner function of one ConfigInvokerConditionInfo menu entry. Prepare events from
 * the entry are stored and served as this function's prepare data. Every input value is handed
 * straight back to the entry's ListPane.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Buffers ValueEventArgs or ConfigChanged events to the Control assignment if necessary
    /// </summary>
    internal class ClientEventArgsConditionInfo : AssignerFunction
    {
        private readonly ConfigInvokerConditionInfo mMenuEntry;
        private PrepareEventArgs mConfigChanged;

        public ClientEventArgsConditionInfo(FunctionId function, ConfigInvokerConditionInfo menuEntry)
            : base(function, DisplayAs.Undefined, null, InputValidity.Both, OutputValidity.Both,
            DisplayUnits.Value, LedColourType.Undefined)
        {
            mMenuEntry = menuEntry;
        }

        public void AddFunctionAndDisconnectNetwork(PrepareEventArgs e)
        {
            // The stored event replaces any earlier one, so only the latest prepare event is
            // served.
            mConfigChanged = e.Clone() as PrepareEventArgs;
            // Re-running the prepare cycle makes CollatePrepareData return the stored event.
            PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            // Until AddFunctionAndDisconnectNetwork has stored an event, the base class collates
            // prepare data as usual.
            if (mConfigChanged != null)
            {
                base.PrepareData = mConfigChanged;
                return;
            }
            base.CollatePrepareData();
        }

        protected override void Input(ValueEventArgs e)
        {
            mMenuEntry.ListPane(e);
        }
    }
}
