/*
 * Provides a momentary clear-attention switch: a bool parameter controller whose function resets
 * its value to false after each hardware update in which it was true, so setting it acts as a
 * one-shot trigger. The function is grouped so that a master sets its slaves, and it is marked as
 * not stored.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.NetworkTypes;




namespace PRIRORA.IODevice.GenericControl
{

    public sealed class ClearAttentionLedsParameterController : BoolParameterController
    {
        /// <summary>
        /// Builds the FunctionId from its parts and delegates to the other constructor.
        /// </summary>
        public ClearAttentionLedsParameterController(string functionName, AssignerRegularity functionRegularity, int functionRegular, int functionIndex)

            : this(new FunctionId(functionName, functionRegularity, functionRegular, functionIndex))
        {
        }
        public ClearAttentionLedsParameterController(FunctionId functionId)

            : base(new ClearAttentionLedsFunction(functionId))
        {
        }

        [GroupingAttribute("MasterSetsSlaves")]   // Create a logical link between the master and all the slaves
        [StorageAttribute("None")]            // The user doesn't need to save this parameter
        private sealed class ClearAttentionLedsFunction : BoolParameterControlBoolGenericFunction
        {
            public ClearAttentionLedsFunction(FunctionId functionId)

                : base(functionId, Names, AutoSection.NotSet, false)
            {
            }

            private static readonly string[] Names = new[] { "ClAt", "Clear", "Clear Att", "Clear Attention" };
            protected override void UpdateHardware()
            {
                // The base update runs first with the true value, and only afterwards is the value
                // reset.
                base.UpdateHardware();
                if (this.CurrentBoolValue.BoolValue)
                {
                    this.SetValue(BoolValueEventArgs.False, false);
                }
            }
        }
    }
}
