using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Structure that holds what was said, where and when.
    /// </summary>
    class EmulatorQueue
    {
        public readonly DateTime previousCaption;
        Device device;
        public Device MethodCalls
        {
            get { return device; }

            private set
            {
                device = value;
            }
        }

        public EmulatorQueue(DateTime time, Device device)
        {
            MethodCalls = device;
            this.previousCaption = time;
        }
    }
}
