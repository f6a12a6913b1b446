/*
 * Tracks an on/off state driven by LED values. A Display value counts only after the most recent
 * Prepare reported valid output. An invalid Prepare forces the state off. Changes of state trigger
 * actions: turning on calls the function-group swapper's Swap, and turning off calls the
 * LED-driven swapper's HandleLedSwitchOff. InitState reads false until a state is first set.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    internal class SelectionInfo : AssignerControl
    {
        private bool? _state;

        private readonly FunctionGroupSwapper functionGroupSwapper;
        private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
        private PrepareEventArgs initInfo;

        public SelectionInfo(string projectPath, AssignerRegularity parameters, int id, int parentId, LedDrivenGroupSwapper ledDrivenGroupSwapper) : base(projectPath, parameters, id, parentId)
        {
            functionGroupSwapper = new FunctionGroupSwapper();
            this.ledDrivenGroupSwapper = ledDrivenGroupSwapper;
        }

        public bool InitState => _state ?? false;

        public FunctionGroupSwapper FunctionGroupSwapper => functionGroupSwapper;

        public override void Display(ValueEventArgs valueInfo)
        {
            // Reads the field once, so the null and validity checks apply to the same object.
            // Values arriving before any Prepare are ignored.
            PrepareEventArgs tempInfo = initInfo;
            if (tempInfo != null && tempInfo.OutputValid == OutputValidity.Valid)
            {
                if (valueInfo is LedValueEventArgs ledInfo)
                {
                    SetInitState(ledInfo.LedStatus == LedStatus.On);
                }
            }
        }

        public override void Prepare(PrepareEventArgs initInfo)
        {
            this.initInfo = initInfo;
            if (this.initInfo.OutputValid != OutputValidity.Valid)
            {
                SetInitState(false);
            }
        }

        /// <summary>
        /// Acts only on a change, and the very first call always acts because _state starts unset.
        /// Example: On, On, Off gives Swap, nothing, then HandleLedSwitchOff.
        /// </summary>
        private void SetInitState(bool state)
        {
            if (!_state.HasValue || _state.Value != state)
            {
                _state = state;
                if (state)
                {
                    FunctionGroupSwapper.Swap();
                }
                else
                {
                    SwitchOff();
                }
            }
        }

        private void SwitchOff()
        {
            ledDrivenGroupSwapper.HandleLedSwitchOff();
        }
    }
}
