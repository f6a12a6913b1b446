/*
 * Provides the gain-share switch for one gain-compensation section. Switch input turns tracking on
 * or off through the owning ReferenceLoader, while the switch LED is driven separately through
 * DisableActivity and starts off.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class OptionsEditor : DisableableAssignerFunction
    {
        private static readonly string[] legends = { "Shr", "Share", "Gain Share" };

        private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;
        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

        private readonly ReferenceLoader section;

        public OptionsEditor(string name, AssignerRegularity regularity, int sectionIndex, int index, ReferenceLoader section) :
            base(name, regularity, sectionIndex, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            this.section = section;
            AddLegends(legends);
            DisableActivity(false);
        }

        /// <summary>
        /// On and Off set the state directly, and Press toggles it against the current tracking
        /// state. For example, Press while tracking calls IncreaseProject(false). Any other switch
        /// value leaves on null, so nothing changes.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var result = e as SwitchValueEventArgs;

            // Input that is not a switch value is traced as an error and ignored.
            if (result == null)
            {
                ReferenceLoader.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GainCompensateAssignerFunction received input of unknown type {0}", e.GetType());
                return;
            }

            bool? on = null;

            switch (result.SwitchValue)
            {
                case SwitchEventType.On:
                    on = true;
                    break;
                case SwitchEventType.Off:
                    on = false;
                    break;
                case SwitchEventType.Press:
                    on = !section.ReplacePage;
                    break;
            }

            if (on.HasValue)
            {
                section.IncreaseProject(on.Value);
            }
        }

        public void DisableActivity(bool on)
        {
            SendToDisplays(on ? ledOn : ledOff);
        }
    }
}
