/*
 * Ties together one gain-compensation section: a FormScope for the corrected gain, a DomainQueue
 * for the tracked gain, an OptionsEditor share switch and an LED indicator fed from the corrected
 * gain. On a non-slave, a named gain control feeds display and prepare events into controlValue
 * and prepareState. ExitPackage then writes the tracked value minus the current control value into
 * the corrected gain when tracking is active and the control output is valid, and 0 otherwise.
 * Slaves never compute; their tracked gain is grouped under the corrected gain as its master.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class ReferenceLoader
    {
        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("GainCompensationSection");

        /// <summary>
        /// Unsuffixed names of the functions each section creates, exposed through UpdateStub.
        /// </summary>
        private static readonly HashSet<string> functionNames = new HashSet<string> { "CompensationGain", "GainShare", "CompensationGainLedIndicator" };

        private readonly AssignerRegularity regularity;

        private readonly FormScope compensationGain;
        private readonly DomainQueue trackedGain;
        private readonly OptionsEditor gainShare;

        /// <summary>
        /// Last values from the gain control's events. Both stay null on slaves and before the
        /// first event, and ExitPackage treats either case as no compensation.
        /// </summary>
        private RealValueEventArgs controlValue;
        private PrepareEventArgs prepareState;

        internal static IEnumerable<string> UpdateStub
        {
            get { return functionNames;  }
        }

        public ReferenceLoader(string suffix, AssignerRegularity regularity, int section, int index, ProcessingBlock block, string gainControlName, RealGenericFunction gainFunction)
        {
            this.regularity = regularity;

            // Gain compensation 'corrected gain' value
            var gainName = "CompensationGain" + suffix;
            {
                block.StoreFunction(this.compensationGain = new FormScope(gainName, regularity, section, index));
            }

            // Compensation 'enable' control
            {
                block.StoreAssignerFunction(this.gainShare = new OptionsEditor("GainShare" + suffix, regularity, section, index, this),
                    LedColourType.Yellow);
            }

            // gainShare must already exist here. Because no prepare event has arrived yet, the
            // share switch starts out marked invalid.
            UpdateShareValidity();

            // Created before the control's event handlers are attached, because both handlers
            // reach trackedGain.
            block.StoreFunction(this.trackedGain = new DomainQueue("TrackedGainNull" + suffix, regularity, section, index, this));

            // Slaves do not listen to the gain control; their tracked gain follows their corrected
            // gain, which only a master recomputes.
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                var controlAssigner = new EventAssignerControl("GainControl" + suffix, regularity, section, index);
                controlAssigner.PrepareChanged += OnPrepareChanged;
                controlAssigner.DisplayChanged += OnDisplayChanged;

                Assigner.TheAssigner.AssignByName(controlAssigner, gainControlName, regularity, section, index);
            }
            
            if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                ((MasterSlaveGenericGrouping) this.trackedGain.GenericGrouping).AddMaster(this.compensationGain, true, false);
            }


            // LED indicator to signal when gain compensation is applied:
            var indicatorName = "CompensationGainLedIndicator" + suffix;
            new RealToLed(gainName, regularity, section, index, indicatorName, StandardLegends.IOCompensationGainFunctionLegends, ReferenceLoader.ledIndications, ReferenceLoader.ledOn);
        }

        /// <summary>
        /// A new control value recomputes compensation only while tracking; otherwise this handler
        /// leaves the corrected gain as it was.
        /// </summary>
        private void OnDisplayChanged(object sender, ValueEventArgs value)
        {
            controlValue = value as RealValueEventArgs;
            if (this.trackedGain.ExitDockingPane())
            {
                ExitPackage();
            }
        }

        private static readonly LedValueEventArgs ledOn = LedValueEventArgs.Create(LedStatus.Dim, LedColourType.Green, LedColourType.NotSet);

        /// <summary>
        /// Sorted by key, with 0 paired with Off and 0.000001 with dim orange; the table is passed
        /// with ledOn to the RealToLed indicator for the corrected gain.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> ledIndications =
            new SortedDictionary<double, LedValueEventArgs>
                {
                    { 0, LedValueEventArgs.Off },
                    { 0.000001, LedValueEventArgs.Create(LedStatus.Dim, LedColourType.Orange, LedColourType.NotSet) }
                };


        private void OnPrepareChanged(object sender, PrepareEventArgs prepare)
        {
            prepareState = prepare;
            UpdateShareValidity();
            // Losing output validity forces a recompute, which writes 0 because ExitPackage
            // requires a valid output.
            if (prepareState.OutputValid != OutputValidity.OutputValid)
            {
                ExitPackage();
            }
        }

        public bool ReplacePage
        {
            get { return trackedGain.ExitDockingPane(); }
        }

        /// <summary>
        /// Acts only when the requested state differs from the current one. Turning on stores the
        /// current control value as the tracked value, so compensation starts at 0 and then follows
        /// the control: with a tracked value of 7 and the control later at 4, the result is 7 − 4 =
        /// 3. Turning off restores the not-tracking sentinel.
        /// </summary>
        public void IncreaseProject(bool on)
        {
            if (on != ReplacePage)
            {
                if (on)
                {
                    trackedGain.SetValue(new RealValueEventArgs(controlValue.RealValue), false, FunctionNewValueOrigin.Unknown);
                }
                else
                {
                    trackedGain.AllocateControl();
                }
            }
        }

        private void UpdateShareValidity()
        {
            var valid = prepareState != null && prepareState.OutputValid == OutputValidity.OutputValid;
            gainShare.SetValidity(valid);
        }

        /// <summary>
        /// Each field is copied into a local once, so a single computation uses one snapshot of
        /// controlValue and prepareState even if an event replaces them meanwhile.
        /// </summary>
        public void ExitPackage()
        {
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                var currentGain = 0.0;
                RealValueEventArgs control = controlValue;
                if (control != null)
                {
                    PrepareEventArgs prepare = prepareState;
                    if (prepare != null && prepare.OutputValid == OutputValidity.OutputValid)
                    {
                        double currentControlValue;
                        if (trackedGain.DisableServer(out currentControlValue))
                        {
                            currentGain = currentControlValue - control.RealValue;
                        }
                    }
                }

                compensationGain.SetValue(new RealValueEventArgs(currentGain), false, FunctionNewValueOrigin.Unknown);
            }
        }

        /// <summary>
        /// Lights the share LED exactly while tracking is active.
        /// </summary>
        public void InsertControl()
        {
            gainShare.DisableActivity(ReplacePage);
        }
    }
}
