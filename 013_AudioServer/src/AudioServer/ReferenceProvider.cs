/*
 * Switch-style assigner that drives two caller-supplied actions: an On input runs start, an Off
 * input runs stop, and a Press toggles between them according to the LED status last displayed.
 * Any other switch event and any non-switch input are ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    internal class ReferenceProvider : DisableableAssignerFunction
    {
        private static readonly string[] Legends = { "Gen", "Generate" };

        private readonly Action start;
        private readonly Action stop;

        /// <summary>
        /// Reads Off when nothing has been displayed yet or the displayed value is not an LED
        /// value, so the first Press in that state runs start.
        /// </summary>
        public LedStatus AttachBuilder => (LastDisplayedValue as LedValueEventArgs)?.LedStatus ?? LedStatus.Off;

        public ReferenceProvider(string name, AssignerRegularity regularity, int channel, int index,
            Action start, Action stop)
            : base(name, regularity, channel, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off)
        {
            AddLegends(Legends);

            this.start = start;
            this.stop = stop;
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs switchValue)
            {
                if (switchValue.SwitchValue == SwitchEventType.On)
                {
                    start();
                    return;
                }

                if (switchValue.SwitchValue == SwitchEventType.Off)
                {
                    stop();
                    return;
                }

                if (switchValue.SwitchValue == SwitchEventType.Press)
                {
                    // Only an Off status starts; every other status stops.
                    if (AttachBuilder == LedStatus.Off)
                    {
                        start();
                        return;
                    }

                    stop();
                }
            }
        }
    }
}
