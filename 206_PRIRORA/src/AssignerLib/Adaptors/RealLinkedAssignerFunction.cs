/*
 * Forwards input to a primary function and, on real-valued input while the link is active, also
 * drives linked functions so they follow the primary's change. A primary control and one control
 * per linked function are assigned by id, and their prepare and display events update shared
 * state: the primary's last valid displayed value and, per linked control, a LinkedOutputInfo with
 * validity and last valid value. Input derives each linked output from the linked function's last
 * value and the difference or ratio between the new input and the primary's last value, sends it
 * only if it changed, then forwards the input to the primary. This function's display and prepare
 * data follow the primary's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class RealLinkedAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// How a linked output follows the primary: Unchanged copies the input, Delta adds the
        /// input's change, NegateDelta subtracts it, Factor scales by new over old, InvertFactor by
        /// old over new.
        /// </summary>
        public enum LinkBehaviour
        {
            Unchanged,
            Delta,
            NegateDelta,
            Factor,
            InvertFactor,
        }

        private readonly EventAssignerControl control;
        /// <summary>
        /// The primary's last real value seen on its displays while its output was valid; null
        /// after the primary reports invalid output, which stops every behaviour except Unchanged.
        /// </summary>
        private double? lastInputRealValue;
        private readonly Dictionary<EventAssignerControl, LinkedOutputInfo> outputControlSet;
        private bool linkIsActive;

        public RealLinkedAssignerFunction(
            string name, 
            AssignerRegularity regularity, 
            int regular, 
            int index,
            NetworkFunctionId primaryFunctionId,
            Dictionary<NetworkFunctionId, LinkBehaviour> linkedFunctions)
            : base(name, regularity, regular, index, PlusMinusOneRealRange.DisplayAs)
        {
            PriroraAssert.Assert(linkedFunctions != null);

            // Links start active; when set false, Input only forwards to the primary.
            LinkIsActive = true;

            this.control = new EventAssignerControl(CreateControlId(primaryFunctionId, true));

            this.control.PrepareChanged += this.OnPrimaryPrepareChanged;
            this.control.DisplayChanged += this.OnPrimaryDisplayChanged;
            Assigner.TheAssigner.AssignById(this.control, primaryFunctionId, primaryFunctionId.Location);
            
            // Each linked function gets a fresh control and a LinkedOutputInfo whose output starts
            // not valid, so its value is not recorded until its prepare data reports valid output.
            this.outputControlSet = linkedFunctions.ToDictionary(
                kvp => new EventAssignerControl(CreateControlId(kvp.Key, false)),
                kvp => new LinkedOutputInfo(kvp.Value));

            // Zip pairs controls and function ids by position in each dictionary's enumeration;
            // each control is then assigned to its paired function at that function's location.
            foreach (var ctrl in outputControlSet.Keys.Zip(linkedFunctions.Keys, (ctrl, fn) => new NetworkListConditionSet<EventAssignerControl, NetworkFunctionId>(ctrl, fn)))
            {
                ctrl.ctrl.PrepareChanged += OnLinkedPrepareChanged;
                ctrl.ctrl.DisplayChanged += this.OnLinkedDisplayChanged;
                Assigner.TheAssigner.AssignById(ctrl.ctrl, ctrl.fn, ctrl.fn.Location);
            }
        }

        public RealLinkedAssignerFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            NetworkFunctionId primaryFunctionId,
            NetworkFunctionId linkedFunctionId,
            LinkBehaviour linkedBehaviour)
            : this(name, regularity, regular, index, primaryFunctionId, new Dictionary<NetworkFunctionId, LinkBehaviour> { { linkedFunctionId, linkedBehaviour } })
        {
        }

        /// <summary>
        /// One shared instance marking input and output invalid, used as the base display setting
        /// and as fallback prepare data until the primary provides its own.
        /// </summary>
        private static readonly PrepareEventArgs PlusMinusOneRealRange = new PrepareEventArgs 
        {
            InputValid = InputValidity.Invalid,
            OutputValid = OutputValidity.Invalid,
        };

        /// <summary>
        /// Example: function "Gain" yields "Gain.RealLinkedAdaptor.PrimaryCtrl" for the primary and
        /// "Gain.RealLinkedAdaptor.Ctrl" for a linked control, keeping the function's regularity,
        /// regular and index.
        /// </summary>
        private static ControlId CreateControlId(FunctionId functionId, bool primary)
        {
            return new ControlId(
                functionId.Name + ".RealLinkedAdaptor." + (primary ? "Primary" : "") + "Ctrl",
                functionId.Regularity,
                functionId.Regular,
                functionId.Index
                );
        }

        public bool LinkIsActive
        {
            get { return this.linkIsActive; }
            set { this.linkIsActive = value; }
        }

        protected override void CollatePrepareData()
        {
            if (PrepareData == null)
            {
                PrepareData = PlusMinusOneRealRange;
            }
        }

        private bool OutputIsValid()
        {
            var prepareData = PrepareData;

            return prepareData != null && prepareData.OutputValid == OutputValidity.Valid;
        }

        private void OnPrimaryPrepareChanged(object sender, PrepareEventArgs e)
        {
            // Adopts the primary's prepare data as this function's own; invalid output clears
            // lastInputRealValue, then controls are re-prepared without a display call.
            PrepareData = e;

            if (!this.OutputIsValid())
            {
                this.lastInputRealValue = null;
            }

            this.PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        private void OnPrimaryDisplayChanged(object sender, ValueEventArgs e)
        {
            // Records the value only when output is valid and the args are real, but forwards
            // every display event to this function's displays.
            if (this.OutputIsValid())
            {
                var realValueEventArgs = e as RealValueEventArgs;
                if (realValueEventArgs != null)
                {
                    this.lastInputRealValue = realValueEventArgs.RealValue;
                }
            }

            this.SendToDisplays(e);
        }

        private void OnLinkedPrepareChanged(object sender, PrepareEventArgs e)
        {
            var eventAssignerControl = sender as EventAssignerControl;
            LinkedOutputInfo mappingInfo;
            if (eventAssignerControl != null && this.outputControlSet.TryGetValue(eventAssignerControl, out mappingInfo))
            {
                // An invalid linked output forgets its last value, so behaviours other than
                // Unchanged send nothing to it until it displays again while valid.
                mappingInfo.IsOutputValid = e.OutputValid == OutputValidity.Valid;

                if (!mappingInfo.IsOutputValid)
                {
                    mappingInfo.LastDisplayedRealValue = null;
                }
            }
        }

        private void OnLinkedDisplayChanged(object sender, ValueEventArgs e)
        {
            var eventAssignerControl = sender as EventAssignerControl;
            var realValueEventArgs = e as RealValueEventArgs;
            LinkedOutputInfo mappingInfo;
            if (eventAssignerControl != null && realValueEventArgs != null && this.outputControlSet.TryGetValue(eventAssignerControl, out mappingInfo))
            {
                if (mappingInfo.IsOutputValid)
                {
                    mappingInfo.LastDisplayedRealValue = realValueEventArgs.RealValue;
                }
            }
        }

        protected internal override void Input(ValueEventArgs e)
        {
            var realValueEventArgs = e as RealValueEventArgs;
            // Non-real values and an inactive link skip the linked outputs but still reach the
            // primary at the end.
            if (this.LinkIsActive && realValueEventArgs != null)
            {
                var inValue = realValueEventArgs.RealValue;
                foreach (var kvp in this.outputControlSet)
                {
                    var eventAssignerControl = kvp.Key;
                    var mappingInfo = kvp.Value;
                    double? outValue;

                    // check first if the output control is LinkBehaviour.Unchanged and pass unchanged
                    if (mappingInfo.LinkBehaviour == LinkBehaviour.Unchanged)
                    {
                        outValue = inValue;
                    }
                    else if (this.lastInputRealValue == null)
                    {
                        // Without a known primary value there is no change to apply, so nothing is
                        // sent.
                        outValue = null;
                    }
                    else
                    {
                        // Example with primary last 0.5, input 0.7 and linked last 0.2: Delta
                        // gives 0.4, NegateDelta 0.0, Factor 0.2*0.7/0.5 = 0.28, InvertFactor
                        // 0.2*0.5/0.7 ≈ 0.143. A null linked value stays null and nothing is sent.
                        outValue = mappingInfo.LastDisplayedRealValue;
                        if (outValue != null)
                        {
                            var diff = inValue - this.lastInputRealValue;
                            switch (mappingInfo.LinkBehaviour)
                            {
                                case LinkBehaviour.Delta:
                                    outValue += diff;
                                    break;
                                case LinkBehaviour.NegateDelta:
                                    outValue -= diff;
                                    break;
                                case LinkBehaviour.Factor:
                                    // Division by a zero old value is skipped, leaving outValue at
                                    // the linked value, so the check below sends nothing.
                                    if (lastInputRealValue == 0)
                                    {
                                        break;
                                    }
                                    outValue *= inValue / lastInputRealValue;
                                    break;
                                case LinkBehaviour.InvertFactor:
                                    // A zero input is skipped the same way, leaving outValue equal
                                    // to the last linked value.
                                    if (!inValue.Equals(0))
                                    {
                                        outValue *= lastInputRealValue / inValue;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // Sends only when the new value differs from the last one the linked function
                    // displayed, or when none is recorded; for Unchanged this also happens while
                    // the linked output is not marked valid.
                    if (outValue != null && !outValue.Equals(mappingInfo.LastDisplayedRealValue))
                    {
                        eventAssignerControl.Send(new RealValueEventArgs(outValue.Value));
                    }
                }
            }

            // The input reaches the primary after the linked outputs, whether or not any were
            // sent.
            this.control.Send(e);
        }

        /// <summary>
        /// Per-linked-control state, changed by the linked prepare and display handlers and read by
        /// Input.
        /// </summary>
        private class LinkedOutputInfo
        {
            private bool isOutputValid;
            private double? lastDisplayedRealValue;
            private readonly LinkBehaviour linkBehaviour;

            public LinkedOutputInfo(LinkBehaviour linkBehaviour)
            {
                this.linkBehaviour = linkBehaviour;
            }

            public bool IsOutputValid
            {
                get { return this.isOutputValid; }
                set { this.isOutputValid = value; }
            }

            public double? LastDisplayedRealValue
            {
                get { return this.lastDisplayedRealValue; }
                set { this.lastDisplayedRealValue = value; }
            }

            public LinkBehaviour LinkBehaviour
            {
                get 
                { 
                    return this.linkBehaviour; 
                }
            }
        }
    }
}
