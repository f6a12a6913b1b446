/*
 * Switch assigner that watches a set of boolean settings: its LED shows On when no setting is true
 * and Off as soon as any one is true, and a release input sets every setting to false. Each
 * setting's change event refreshes the LED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ViewContext : DisableableAssignerFunction
    {
        private readonly BoolSettingFunction[] settings;

        public ViewContext(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            string[] legends,
            IEnumerable<BoolSettingFunction> settings)
            : base(
            name,
            regularity,
            regular,
            index,
            DisplayAs.DisplayAsSwitch,
            null,
            InputValidity.InputValid,
            OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown,
            LedColourType.Green)
        {
            base.AddLegends(legends);

            // Settings are copied to an array once and each gets the change handler; the LED is
            // then set right away so it matches the starting values.
            this.settings = settings.ToArray();
            foreach (BoolSettingFunction setting in this.settings)
            {
                setting.SettingChanged += this.OnSettingChanged;
            }

            this.UpdateDisplay();
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs)
            {
                SwitchValueEventArgs switchArgs = (SwitchValueEventArgs)e;

                // Only Release acts; presses and all other input types are ignored.
                if (switchArgs.SwitchValue == SwitchEventType.Release ||
                    switchArgs.SwitchValue == SwitchEventType.Release)
                {
                    // Release all toggles
                    foreach (BoolSettingFunction setting in this.settings)
                    {
                        setting.SetValue(BoolValueEventArgs.False);
                    }
                }
            }
        }

        private void OnSettingChanged(object sender, EventArgs e)
        {
            this.UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // An empty settings list gives On, since Any is false for it.
            ValueEventArgs value = this.settings.Any(setting => setting.CurrentBoolValue.BoolValue) ? (ValueEventArgs)LedValueEventArgs.Off : (ValueEventArgs)LedValueEventArgs.On;

            this.SendToDisplays(value);
        }
    }
}
