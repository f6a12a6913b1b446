/*
 * Event data for an output slot change: ReduceSelection carries the leg and PublishClient the new
 * slot, both fixed at construction. ProcessDictionary raises it and IconService reads both values.
 */
namespace DspIO
{
    using System;

    public sealed class IconSettings : EventArgs
    {
        private readonly int leg;
        private readonly int slot;

        public IconSettings(int leg, int slot)
        {
            this.leg = leg;
            this.slot = slot;
        }

        public int ReduceSelection
        {
            get
            {
                return leg;
            }
        }

        public int PublishClient
        {
            get
            {
                return slot;
            }
        }
    }
}
