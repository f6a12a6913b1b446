/*
 * Builds the GPI device IOs for a profile: inputs when its IO style is one-to-sixty-four, outputs
 * when it is sixty-four-to-one. A small factory object holds the profile so that its methods can
 * serve directly as Select delegates.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace MadiBridge.Driver {
	internal sealed class SelectionHelperDirectoryManager : DeviceIOBuilder {
		private sealed class GpiFactory {
			public IoFamilyProfile profile;

			internal PartitionTypeDirectoryManager CreateInput(int gpiNumber) {
				return new PartitionTypeDirectoryManager(profile.Slot, gpiNumber);
			}

			internal XmlFileLayoutDirectoryManager CreateOutput(int gpiNumber) {
				return new XmlFileLayoutDirectoryManager(profile.Slot, gpiNumber);
			}
		}

		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) {
			GpiFactory factory = new GpiFactory();
			factory.profile = ioFamilyProfile;
			// Range(1, 4) yields GPI numbers 1, 2, 3 and 4, so each profile gives four IOs, all
			// facing one way. A disabled or unknown style throws rather than returning an empty
			// array.
			return factory.profile.IoStyle switch {
				IoStyle.Disabled => throw new ArgumentException(), 
				IoStyle.OneToSixtyFour => Enumerable.Range(1, 4).Select(factory.CreateInput).ToArray<DeviceIO>(), 
				IoStyle.SixtyFourToOne => Enumerable.Range(1, 4).Select(factory.CreateOutput).ToArray<DeviceIO>(), 
				_ => throw new ArgumentOutOfRangeException(), 
			};
		}
	}
}
