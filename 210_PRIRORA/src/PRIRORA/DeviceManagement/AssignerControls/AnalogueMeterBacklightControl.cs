/*
 * Sets an analogue meter's backlight brightness from two inputs: the on/off state carried by
 * DisplayIfValidChanged and the brightness fractions of any registered dimmers. A change in either
 * input recomputes one value and writes it to the meter driver. The dimmer list is locked both
 * when a dimmer is added and while it is read.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO.AnalogueMeter;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public class AnalogueMeterBacklightControl : DisplayIfValidEventAssignerControl
    {
        public AnalogueMeterBacklightControl(string name, AssignerRegularity regularity, int regular, int index,
            AnalogueMeterDriver analogueMeterDriver) : base(name, regularity, regular, index)
        {
            this.analogueMeterDriver = analogueMeterDriver;
            DisplayIfValidChanged += (sender, e) =>
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                // The backlight counts as on only when the event args are LedValueEventArgs with a
                // status other than Off; any other args type turns it off.
                backlightOn = ledValueEventArgs != null && ledValueEventArgs.LedStatus != LedStatus.Off;
                ProcessBrightnessChange();
            };
        }
        private readonly AnalogueMeterDriver analogueMeterDriver;

        private readonly List<ILedDimmer> ledDimmers = new List<ILedDimmer>();
        private bool backlightOn;

        public void RegisterLedDimmer(ILedDimmer ledDimmer)
        {
            lock (ledDimmers)
                ledDimmers.Add(ledDimmer);

            // The handler is attached after the dimmer is in the list, so a change from this
            // dimmer recomputes a product that already includes it.
            ledDimmer.BrightnessFractionChanged += (sender, e) => ProcessBrightnessChange();
        }

        private void ProcessBrightnessChange()
        {
            double brightnessFraction;
            // When lit, the result is the product of all dimmer fractions. Dimmers at 0.5 and 0.8
            // give 0.4, and with no dimmers registered the meter goes to full brightness, 1.
            if (backlightOn)
            {
                brightnessFraction = 1;
                lock (ledDimmers)
                    foreach (var ledDimmer in ledDimmers)
                        brightnessFraction *= ledDimmer.BrightnessFraction;
                        
            }
            else
                brightnessFraction = 0;

            // Every recompute writes the driver, even when the value has not changed.
            analogueMeterDriver.MeterBrightnessFraction = brightnessFraction;
        }
    }
}
