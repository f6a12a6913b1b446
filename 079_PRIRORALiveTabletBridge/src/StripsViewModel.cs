/*
 * Holds one strip view model per fader, numbered from 1, and exposes all their meter levels as one
 * byte array. UpdateFaderMeterData rebuilds that array by concatenating each strip's meter bytes
 * in strip order, then publishes it with one change notification.
 */
using System;
using System.Collections;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge
{
    public class StripsViewModel : ContainerViewModel
    {
        private byte[] m_meterData;

        public ArrayList Strips { get; private set; }

        public byte[] MeterData
        {
            get => m_meterData;
            private set
            {
                m_meterData = value;
                OnPropertyChanged("MeterData");
            }
        }

        public StripsViewModel(int numFaders, string instPrefix)
        {
            Strips = new ArrayList();

            for (int i = 0; i < numFaders; i++)
            {
                var stripVm = new StripViewModel(i + 1, instPrefix);
                AddChildren(stripVm);
                Strips.Add(stripVm);
            }
        }

        /// <summary>
        /// A null second array returns the first unchanged; first must not be null. For example, 2
        /// bytes and 3 bytes give a new 5-byte array with first's bytes leading.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            if (second == null)
            {
                return first;
            }

            var bytes = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, bytes, 0, first.Length);
            Buffer.BlockCopy(second, 0, bytes, first.Length, second.Length);
            return bytes;
        }

        /// <summary>
        /// Starts from an empty array and appends each strip's levels in turn, so with no strips
        /// MeterData becomes empty. Entries that are not StripViewModel are skipped.
        /// </summary>
        public void UpdateFaderMeterData()
        {
            var meterData = Array.Empty<byte>();

            for (int i = 0; i < Strips.Count; ++i)
            {
                if (Strips[i] is StripViewModel stripVm)
                {
                    meterData = Combine(meterData, stripVm.Meter.GetMeterLevelsAsByteArray());
                }
            }

            MeterData = meterData;
        }
    }
}
