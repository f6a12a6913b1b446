/*
 * An assigner function bound to one soft key that forwards every input value to that key's
 * ConnectDatabase and lets the key supply the prepare data it reports. AddActivity stores a copy
 * and re-runs preparation, after which CollatePrepareData hands out that stored data instead of
 * the base result.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Key function input and output forwarder feature for the soft keys
    /// </summary>
    internal class DockingPaneTokenEditorSerializer : AssignerFunction
    {
        private readonly SymbolTreeEditorSerializer softKey;

        /// <summary>
        /// Null until AddActivity is first called; nothing here clears it again.
        /// </summary>
        private PrepareEventArgs pendingPrepareData;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="softKey"></param>
        public DockingPaneTokenEditorSerializer(FunctionId functionId, SymbolTreeEditorSerializer softKey)
            : base(functionId, DisplayAs.Touch, null, InputValidity.Set, OutputValidity.Set, DisplayUnits.Text, LedColourType.Amber, true)
        {
            this.softKey = softKey;
        }

        public void AddActivity(PrepareEventArgs prepareData)
        {
            // The copy keeps later changes by the caller out of the stored data; a clone of
            // another type leaves this null.
            pendingPrepareData = prepareData.Clone() as PrepareEventArgs;

            PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            if (pendingPrepareData == null)
            {
                base.CollatePrepareData();
            }
            else
            {
                PrepareData = pendingPrepareData;
            }
        }

        /// <summary>
        /// Handle input values
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            softKey.ConnectDatabase(e);
        }
    }
}
