/*
 * Drives a switch that clears a group of boolean settings and uses its LED to show whether all of
 * them are off. The constructor copies the settings into an array, subscribes to each one's
 * SettingChanged event and sets the LED once. After that, every change to any setting refreshes
 * the LED, and a press sets each setting to false.
 */
using System;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace AudioServer
{
    internal class QueueSite : DisableableAssignerFunction
    {
        private readonly BoolSettingFunction[] settings;

        public QueueSite(string name, AssignerRegularity regularity, int channel, int slot, string[] legends, System.Collections.Generic.IEnumerable<BoolSettingFunction> settings)
            : base(name, regularity, channel, slot, DisplayAs.DisplayAsSwitch,
            null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,LedColourType.NotSet)
        {
            AddLegends(legends);

            // The sequence is copied once, so later changes to the caller's collection do not add
            // or remove settings. An empty sequence leaves the LED on and makes a press do
            // nothing.
            this.settings = settings.ToArray();
            foreach (var setting in this.settings)
            {
                // Handlers are never removed, so each setting keeps a reference to this object for
                // as long as the setting lives.
                setting.SettingChanged += new EventHandler(OnSettingChanged);
            }
            UpdateLed();
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs switchArgs)
            {
                // Only press events act, and other switch events are ignored.
                if (switchArgs.SwitchValue == SwitchEventType.Press || switchArgs.SwitchValue == SwitchEventType.Press)
                {
                    foreach (var setting in settings)
                    {
                        setting.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
                    }
                }
            }
        }


        #region ============================================= Other Methods =============================================

        private void OnSettingChanged(object sender, EventArgs e)
        {
            UpdateLed();
        }

        private void UpdateLed()
        {
            // The LED turns off as soon as any setting is true and is on only when every setting
            // is false. For example, with settings false, true, false, it is off.
            SendToDisplays(settings.Any(setting => setting.CurrentBoolValue.BoolValue) ? LedValueEventArgs.Off : LedValueEventArgs.On);
        }

        #endregion
    }
}
