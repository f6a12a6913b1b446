using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Combines an off and an on switch function into one function, where the LED state of a changeover
    /// switch chooses which of the two is active.
    /// </summary>
    public class TwoToOneSwitch : TwoToOneSwitchBase
    {
        #region Construction and Destruction

        /// <summary>Set up a two-to-one function, with a changeover control assigned to the changeover switch
        /// whose LED state chooses between off and on</summary>
        private TwoToOneSwitch(FunctionId offAdaptFunctionId,
            FunctionId onAdaptFunctionId,
            FunctionId combinedFunctionId,
            FunctionId changeoverFunctionId,
            string[] combinedFunctionLegends = null,
            FunctionType? pullLegendsFrom = null,
            FunctionType? pullColourFrom = null,
            FunctionType? lockInputTo = null,
            FunctionType? lockOutputFrom = null,
            bool inputLockedByDefault = false)
            : base(
                offAdaptFunctionId,
                onAdaptFunctionId,
                combinedFunctionId,
                combinedFunctionLegends,
                pullLegendsFrom,
                pullColourFrom,
                lockInputTo,
                lockOutputFrom,
                inputLockedByDefault)
        {
            // The changeover control copies the combined function's regularity, regular and index,
            // but takes its own derived name.
            var changeoverControl = new ChangeoverControl(combinedFunctionId.Name + ".TwoToOneSwitch.ChangeoverControl",
                combinedFunctionId.Regularity, combinedFunctionId.Regular, combinedFunctionId.Index,
                this);

            // The assignment runs after the base constructor, so the off, on and combined
            // functions already exist when the changeover sends prepare or display data.
            Assigner.TheAssigner.AssignById(changeoverControl, changeoverFunctionId);
        }

        /// <summary>Set up a two-to-one function from an off and an on switch function and a changeover switch</summary>
        /// <param name="offOriginalFunctionId">Original control to adapt to off</param>
        /// <param name="onOriginalFunctionId">Original control to adapt to on</param>
        /// <param name="combinedFunctionId">New function definition for the combined function</param>
        /// <param name="changeoverFunctionId">Switch whose LED state chooses between off and on</param>
        /// <param name="combinedFunctionLegends">Legends to use for the combined function</param>
        /// <param name="pullLegendsFrom">Which of the functions to take legends from</param>
        /// <param name="pullColourFrom">Which of the functions to take colour from</param>
        /// <param name="lockInputTo">Which of the functions input is locked to</param>
        /// <param name="lockOutputFrom">Which of the functions output is taken from</param>
        public TwoToOneSwitch(FunctionId offOriginalFunctionId,
            FunctionId onOriginalFunctionId,
            FunctionId combinedFunctionId,
            FunctionId changeoverFunctionId,
            string[] combinedFunctionLegends = null,
            FunctionType? pullLegendsFrom = null,
            FunctionType? pullColourFrom = null,
            FunctionType? lockInputTo = null,
            FunctionType? lockOutputFrom = null)
            : this(offOriginalFunctionId, onOriginalFunctionId, combinedFunctionId, changeoverFunctionId,
                  combinedFunctionLegends,
                  pullLegendsFrom,
                  pullColourFrom,
                  lockInputTo,
                  lockOutputFrom,
                  false)
        {
        }
        #endregion

        /// <summary>Map LED state from changeover switch onto the active function</summary>
        /// <param name="changeoverOn">True if the changeover switch's LED is not off</param>
        void SetActiveFromChangeover(bool changeoverOn)
        {
            // True selects the on function and false selects the off function.
            SetActiveFunction(changeoverOn);
        }

        /// <summary>Control assigned to the changeover switch; passes its LED state on to the owning TwoToOneSwitch.</summary>
        private class ChangeoverControl : AssignerControl
        {
            private readonly TwoToOneSwitch owner;
            private PrepareEventArgs prepareData;

            public ChangeoverControl(string name,
                AssignerRegularity regularity,
                int regular,
                int index,
                TwoToOneSwitch twoToOneSwitch)
                : base(name, regularity, regular, index)
            {
                owner = twoToOneSwitch;
            }

            public override void Display(ValueEventArgs e)
            {
                // Until a Prepare with valid output has arrived, or while output is invalid, any
                // display value selects the off function.
                if (prepareData != null && prepareData.OutputValid == OutputValidity.OutputValid)
                {
                    if (!(e is LedValueEventArgs ledValueEventArgs))
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "TwoToOneSwitchChangeoverControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                        return;
                    }

                    // Any LED status other than Off, including dim or flashing states, selects the
                    // on function.
                    owner.SetActiveFromChangeover(ledValueEventArgs.LedStatus != LedStatus.Off);
                }
                else
                {
                    owner.SetActiveFromChangeover(false);
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // A changeover that is not YesNo is logged but still accepted. Its later LED
                // values are used just the same.
                if (e.DisplayAs != DisplayAs.DisplayAsSwitch)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "TwoToOneSwitchChangeoverControl received Prepare with DisplayAs {0}", e.DisplayAs);
                }

                prepareData = e;
            }
        }
    }
}
