/*
 * An assigner control that follows an LED on/off state from displayed values, but only while the
 * most recent Prepare reported valid output. An off-to-on change calls Swap on this control's own
 * function group swapper. An on-to-off change goes to the LED-driven swapper supplied to the
 * constructor. Prepare must run before Display has any effect, and an invalid Prepare forces the
 * LED off.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    class StubToken : AssignerControl
    {
        private bool ledIsOn;
        private FunctionGroupSwapper functionGroupSwapper;
        private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
        /// <summary>
        /// Null until the first Prepare call.
        /// </summary>
        private PrepareEventArgs lastPrepareArgs;

        public StubToken(
            string name,
            AssignerRegularity regularity,
            int firstIndex,
            int secondIndex,
            LedDrivenGroupSwapper groupSwapper
        ) : base(name, regularity, firstIndex, secondIndex)
        {
            // Each instance creates its own function group swapper, unlike the LED-driven swapper,
            // which the caller passes in.
            this.FunctionGroupSwapper = new FunctionGroupSwapper();
            this.ledDrivenGroupSwapper = groupSwapper;
        }

        public bool LedIsOn
        {
            get { return this.ledIsOn; }
            private set { this.ledIsOn = value; }
        }

        public FunctionGroupSwapper FunctionGroupSwapper
        {
            get { return this.functionGroupSwapper; }
            private set { this.functionGroupSwapper = value; }
        }

        public override void Display(ValueEventArgs e)
        {
            // Before any Prepare, the null-conditional gives null, which is not Valid, so the
            // value is ignored.
            if (this.lastPrepareArgs?.OutputValid == OutputValidity.Valid)
            {
                if (e is LedValueEventArgs ledValueEventArgs)
                {
                    SetLedState(ledValueEventArgs.LedStatus == LedStatus.On);
                }
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            this.lastPrepareArgs = e;

            if (this.lastPrepareArgs.OutputValid != OutputValidity.Valid)
            {
                // This calls the switch-off handler only if the LED was on.
                SetLedState(false);
            }
        }

        private void SetLedState(bool isOn)
        {
            // Only real changes act, so repeated identical states never swap or switch off twice.
            if (this.LedIsOn != isOn)
            {
                this.LedIsOn = isOn;
                if (this.LedIsOn)
                {
                    this.FunctionGroupSwapper.Swap();
                }
                else
                {
                    HandleLedSwitchOff();
                }
            }
        }

        private void HandleLedSwitchOff()
        {
            this.ledDrivenGroupSwapper.HandleLedSwitchOff();
        }
    }
}
