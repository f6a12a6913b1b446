/*
 * Backs the talkback on/off switch of one TalkbackInjectBlock. The constructor wires a switch
 * assigner with talkback legends, NoGenericStorage and relative master/slave grouping. Each
 * hardware update calls the block's ReduceForm, so a change of state at once selects which gains
 * the summing block applies.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class TalkbackOnOffSwitchBoolGenericFunction : BoolGenericFunction, ClientDictionary
    {
        #region Local Variables

        private readonly TalkbackInjectBlock _talkbackBlock;

        #endregion

        #region Local Functions
        public TalkbackOnOffSwitchBoolGenericFunction(string name, int blockId, AssignerRegularity assignerReg, int blockAssignerBlockIndexOffset, BoolValueEventArgs assignerInitialValue, TalkbackInjectBlock talkbackBlock)
        : base(assignerInitialValue)
        {
            // The owning block must be non-null, because UpdateHardware dereferences it on every
            // update.
            PriroraAssert.Assert(talkbackBlock != null);
            _talkbackBlock = talkbackBlock;

            SetFunctions(new SwitchGenericAssignerFunction(name, assignerReg, blockId, blockAssignerBlockIndexOffset, StandardLegends.TalkbackLegends, this),
                new NoGenericStorage(this),
                new BoolRelativeMasterSlaveGenericGrouping(this));
        }
        
        #endregion

        #region ClientDictionary Implementation
        /// <summary>
        /// Reports the switch's current value.
        /// </summary>
        bool ClientDictionary.ListPane => CurrentBoolValue.BoolValue;

        FunctionId ClientDictionary.FindStream => ((AssignableFunction)GenericAssignerFunction).Id;

        void ClientDictionary.CloseResource(bool newBoolValue)
        {
            // Sets the value with the second argument false and with an unknown origin.
            SetValue(BoolValueEventArgs.GetBoolValueEventArgs(newBoolValue), false, FunctionNewValueOrigin.Unknown);
        }

        #endregion

        /// <summary>
        /// Recomputes all of the block's coefficients rather than only the switched ones, because
        /// the switch changes which gains reach GainB and GainC.
        /// </summary>
        protected override void  UpdateHardware()
        {
 	        _talkbackBlock.ReduceForm();
        }
    }
}
