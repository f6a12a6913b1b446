/*
 * Builds the device I/O list for an I/O family profile: each integer that
 * AssignerRegularityHelper.AllRegulars yields for harvestDetailsYear becomes one audio Io at the
 * profile's slot and style, numbered and named by that integer. Each Io is wrapped in a DeviceIO
 * with a single Component numbered and named 1, and both carry lastPropStoreAndfirstUserData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace IpMidi {
    internal class DiskFactoryActivityQueue : DeviceIOBuilder {
        public DiskFactoryActivityQueue() { }

        public const Int32 lastPropStoreAndfirstUserData = Int32.MaxValue;

        private const Int32 lastCategoryAndfirstUserData = 1;

        public override DeviceIO[] BuildDeviceIO(
            IoFamilyProfile ioFamilyProfile) {

            Func<Int32, DeviceIO> selectAction = (s) => {
                Io tallyK = new Io(ioFamilyProfile.Slot, (UInt16)s, ioFamilyProfile.IoStyle,
                    s.ToString(), Signals.Audio, lastPropStoreAndfirstUserData);

                Component dataByLast = new Component(tallyK, (UInt16)1, 1.ToString(),
                    Signals.Audio, lastPropStoreAndfirstUserData);

                return new DeviceIO(tallyK, new Component[] { dataByLast });
            };

            IEnumerable<Int32> func1 = AssignerRegularityHelper.AllRegulars(
                AssignerRegularity.harvestDetailsYear);

            IEnumerable<DeviceIO> r = from index in func1
                                      select selectAction(index);

            // The query is deferred, so selectAction runs for each index only here, once per call
            // to BuildDeviceIO.
            DeviceIO[] deviceIOs = r.ToArray();
            return deviceIOs;
        }
    }
}
