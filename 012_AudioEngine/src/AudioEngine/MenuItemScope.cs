using System.Net.NetworkInformation;

using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;

namespace AudioEngine
{
        internal class MenuItemScope
        {
            private HcDeviceType hcDeviceType;

            /// <summary>
            /// The sample rate source status associated with a specific Blacklight device
            /// </summary>
            private readonly ComponentCollection sampleRateStatus;

            /// <summary>
            /// The sample rate status object is held by reference, so updates made through
            /// SortStore are visible to every holder of that object.
            /// </summary>
            public MenuItemScope(HcDeviceType deviceType, ComponentCollection sampleRateStatus)
            {
                HcDeviceType = deviceType;
                this.sampleRateStatus = sampleRateStatus;
            }

            /// <summary>
            /// The device that is currently inserted into this Blacklight port
            /// </summary>
            public HcDeviceType HcDeviceType
            {
                get => hcDeviceType;
                private set => hcDeviceType = value;
            }

            /// <summary>
            /// Sample rate source status object of a specific Blacklight device
            /// </summary>
            public ComponentCollection SampleRateStatus => sampleRateStatus;


            /// <summary>
            /// The MAC address associated to this port (if there is a device inserted)
            /// </summary>
            public PhysicalAddress MacAddress { get; private set; }


            /// <summary>
            /// Update the device, sample rate source, sample rate and MAC address.
            /// </summary>
            public bool SortStore(HcDeviceType deviceType, SampleRate sampleRate, PhysicalAddress macAddress)
            {
                var isChanged = false;
                if (HcDeviceType != deviceType)
                {
                    HcDeviceType = deviceType;
                    isChanged = true;
                }

                if (SampleRateStatus.SampleRate != sampleRate)
                {
                    SampleRateStatus.ShowSymbol(sampleRate);
                    isChanged = true;
                }

                // Equals is called on the incoming address, which is compared against the stored
                // one; the stored address starts null, so the first message always counts as a
                // change.
                if (!macAddress.Equals(MacAddress))
                {
                    MacAddress = macAddress;
                    isChanged = true;
                }

                return isChanged;
            }
        }
}
