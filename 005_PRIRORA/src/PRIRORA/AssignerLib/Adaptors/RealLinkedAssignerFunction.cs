/*
 * Forwards every input to a primary function and, when the link is active and the input is a real
 * number, also drives one or more linked functions with a value derived from that input. Controls
 * assigned to the primary and to each linked function report back their prepare and display
 * events. The primary's prepare data becomes this function's own, and the last valid real values
 * displayed by the primary and by each linked function are kept as baselines. Input therefore
 * needs those display events to have arrived before it can produce Delta, NegateDelta, Factor or
 * InvertFactor values.
 */
namespace PRIRORA.AssignerLib.Adaptors
{
    using NetworkTypes;
    using System.Collections.Generic;
    using System.Linq;
    using UtilsLib;

    public class RealLinkedAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Shared invalid prepare data; CollatePrepareData falls back to it whenever PrepareData is
        /// null.
        /// </summary>
        private static readonly PrepareEventArgs DefaultPrepareArgs = new PrepareEventArgs
                                                                     {
                                                                         InputValid = InputValidity.InputInvalid,
                                                                         OutputValid = OutputValidity.OutputInvalid
                                                                     };

        private readonly EventAssignerControl primaryControl;

        private readonly Dictionary<EventAssignerControl, LinkedControlState> linkedControls;

        /// <summary>
        /// Last real value the primary displayed while its output was valid; it is null until then
        /// and after its output turns invalid, which stops the relative behaviours from producing
        /// values.
        /// </summary>
        private double? lastPrimaryValue;

        /// <summary>
        /// How a linked value follows a new primary input. For example, with the linked function
        /// showing 10, the primary last showing 5 and an input of 7: Unchanged sends 7, Delta sends
        /// 10 + (7 - 5) = 12, NegateDelta 10 - 2 = 8, Factor 10 * 7 / 5 = 14 and InvertFactor 10 *
        /// 5 / 7, about 7.14.
        /// </summary>
        public enum LinkBehaviour
        {
            Unchanged,
            Delta,
            NegateDelta,
            Factor,
            InvertFactor
        }

        public RealLinkedAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, FunctionId primaryFunctionId, Dictionary<FunctionId, LinkBehaviour> linkedFunctions)
            : base(
               name,
               regularity,
               regular,
               index,
               DefaultPrepareArgs.DisplayAs,
               null,
               InputValidity.InputValid,
               OutputValidity.OutputValid,
               DisplayUnits.DisplayUnitsUnknown,
               LedColourType.Green,
               true)
        {
            PriroraAssert.Assert(linkedFunctions != null);
            this.LinkIsActive = true;
            // The Primary marker in the id keeps this control distinct from a linked control built
            // for the same function id.
            this.primaryControl = new EventAssignerControl(CreateControlId(primaryFunctionId, true));
            this.primaryControl.PrepareChanged += this.PrimaryControlOnPrepareChanged;
            this.primaryControl.DisplayChanged += this.PrimaryControlOnDisplayChanged;
            Assigner.TheAssigner.AssignById(this.primaryControl, primaryFunctionId);

            // Each linked control starts with IsOutputValid false and no last value, so it yields
            // only Unchanged values until it reports a valid prepare and then a display.
            this.linkedControls = linkedFunctions.ToDictionary(
                k => new EventAssignerControl(CreateControlId(k.Key, false)),
                v => new LinkedControlState(v.Value));

            // Pairs each new control with its function id by enumeration position in the two
            // dictionaries, then subscribes to it and assigns it.
            foreach (var (ctrl, fn) in this.linkedControls.Keys.Zip(linkedFunctions.Keys, (c, f) => (c, f)))
            {
                ctrl.PrepareChanged += this.LinkedControlOnPrepareChanged;
                ctrl.DisplayChanged += this.LinkedControlOnDisplayChanged;
                Assigner.TheAssigner.AssignById(ctrl, fn);
            }
        }

        public RealLinkedAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, FunctionId primaryFunctionId, FunctionId linkedFunctionId, LinkBehaviour linkedBehaviour)
            : this(name, regularity, regular, index, primaryFunctionId, new Dictionary<FunctionId, LinkBehaviour> { { linkedFunctionId, linkedBehaviour } })
        {
        }

        public bool LinkIsActive { get; set; }

        private static ControlId CreateControlId(FunctionId functionId, bool isPrimary)
        {
            return new ControlId(
                functionId.Name + ".RealLinkedAdaptor." + (isPrimary ? "Primary" : string.Empty) + "Ctrl",
                functionId.Regularity,
                functionId.Regular,
                functionId.Index);
        }

        protected override void CollatePrepareData()
        {
            if (this.PrepareData == null)
            {
                this.PrepareData = DefaultPrepareArgs;
            }
        }

        private bool IsPrimaryOutputValid()
        {
            return this.PrepareData?.OutputValid == OutputValidity.OutputValid;
        }

        private void PrimaryControlOnPrepareChanged(object sender, PrepareEventArgs e)
        {
            // The primary's prepare data is adopted as this function's own, and its controls are
            // re-prepared without triggering a display.
            this.PrepareData = e;
            if (!this.IsPrimaryOutputValid())
            {
                // A later valid display must re-establish the baseline before relative links work
                // again.
                this.lastPrimaryValue = null;
            }

            this.PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        private void PrimaryControlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Only real values shown while the primary output is valid become the baseline; the
            // event goes to the displays either way.
            if (this.IsPrimaryOutputValid())
            {
                if (e is RealValueEventArgs valueEventArgs)
                {
                    this.lastPrimaryValue = valueEventArgs.RealValue;
                }
            }

            this.SendToDisplays(e);
        }

        private void LinkedControlOnPrepareChanged(object sender, PrepareEventArgs e)
        {
            if (sender is EventAssignerControl eventAssignerControl
                && this.linkedControls.TryGetValue(eventAssignerControl, out var linkState))
            {
                linkState.IsOutputValid = e.OutputValid == OutputValidity.OutputValid;
                if (!linkState.IsOutputValid)
                {
                    // Clearing the last value stops relative links to this control until it
                    // displays again with valid output.
                    linkState.LastDisplayedRealValue = null;
                }
            }
        }

        private void LinkedControlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            if (sender is EventAssignerControl eventAssignerControl
                && e is RealValueEventArgs valueEventArgs
                && this.linkedControls.TryGetValue(eventAssignerControl, out var linkState)
                && linkState.IsOutputValid)
            {
                linkState.LastDisplayedRealValue = valueEventArgs.RealValue;
            }
        }

        protected internal override void Input(ValueEventArgs e)
        {
            // Non-real input or an inactive link skips the linked functions, but the input still
            // reaches the primary below.
            if (this.LinkIsActive
                && e is RealValueEventArgs valueEventArgs)
            {
                var realValue = valueEventArgs.RealValue;
                foreach (var pair in this.linkedControls)
                {
                    var key = pair.Key;
                    var linkState = pair.Value;
                    double? linkedValue = null;
                    // Unchanged copies the input whatever the baselines are; the other behaviours
                    // need both the primary's and this linked control's last valid values.
                    if (linkState.LinkBehaviour == LinkBehaviour.Unchanged)
                    {
                        linkedValue = realValue;
                    }
                    else if (this.lastPrimaryValue != null)
                    {
                        if (linkState.LastDisplayedRealValue != null)
                        {
                            switch (linkState.LinkBehaviour)
                            {
                                case LinkBehaviour.Delta:
                                    linkedValue = linkState.LastDisplayedRealValue + (realValue - this.lastPrimaryValue);
                                    break;
                                case LinkBehaviour.NegateDelta:
                                    linkedValue = linkState.LastDisplayedRealValue - (realValue - this.lastPrimaryValue);
                                    break;
                                case LinkBehaviour.Factor:
                                    {
                                        // A zero primary baseline would divide by zero, so nothing
                                        // is sent to this link.
                                        if (!this.lastPrimaryValue.Equals(0d))
                                        {
                                            linkedValue = linkState.LastDisplayedRealValue * (realValue / this.lastPrimaryValue);
                                        }

                                        break;
                                    }

                                case LinkBehaviour.InvertFactor:
                                    {
                                        // A zero input would divide by zero, so nothing is sent to
                                        // this link.
                                        if (!realValue.Equals(0d))
                                        {
                                            linkedValue = linkState.LastDisplayedRealValue * (this.lastPrimaryValue / realValue);
                                        }

                                        break;
                                    }
                            }
                        }
                    }

                    // A value equal to what the linked function already shows is not sent again; a
                    // null last value never matches, so a computed value is sent.
                    if (linkedValue != null && !linkedValue.Equals(linkState.LastDisplayedRealValue))
                    {
                        key.Send(new RealValueEventArgs(linkedValue.Value));
                    }
                }
            }

            // The primary receives the original input after the linked functions, whether or not
            // any were driven.
            this.primaryControl.Send(e);
        }

        /// <summary>
        /// Per linked control: its fixed behaviour plus the validity and last real value reported
        /// by its own events.
        /// </summary>
        private class LinkedControlState
        {
            private readonly LinkBehaviour linkBehaviour;

            public LinkedControlState(LinkBehaviour linkBehaviour)
            {
                this.linkBehaviour = linkBehaviour;
            }

            public bool IsOutputValid { get; set; }

            public double? LastDisplayedRealValue { get; set; }

            public LinkBehaviour LinkBehaviour => this.linkBehaviour;
        }
    }
}
