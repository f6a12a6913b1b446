/*
 * Describes a card type of sixteen mono audio IOs per card. The nested Builder builds one DeviceIO
 * per prefixed name from the shared Namer, and each DeviceIO has a single component. ApplyNames
 * later renames the collection's IOs through the same Namer, with or without the card prefix.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Globalization;
using System.Linq;

namespace PRIRORA.LocalIO
{
	internal sealed class MonoCardIOCollection : DeviceIOCollection
	{
		public const Signals Signal = Signals.Audio;

		public const int IosPerCard = 16;

		public const int ComponentsPerIo = 1;

		public const int SignalWidth = 1;

		private static readonly CardIoNamer Namer = new MonoCardIOCollection.MonoIoNamer()
		{
			ComponentsPerIO = 1,
			IOPerCard = 16
		};

		public MonoCardIOCollection(SubHost subHost) : base(subHost, MonoCardIOCollection.Builder.Instance)
		{
		}

		public void ApplyNames(bool includePrefix)
		{
			MonoCardIOCollection.Namer.ApplyNames(this, includePrefix);
		}

		private sealed class Builder : DeviceIOBuilder
		{
			public static readonly MonoCardIOCollection.Builder Instance = new MonoCardIOCollection.Builder();

			private Builder()
			{
			}

			public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
			{
				// The name count, which is the number of prefixes times 16, fixes how many IOs are
				// built, and each name's position plus one becomes its Io number.
				return MonoCardIOCollection.Namer.GetNames(true)
					.Select((name, index) => MonoCardIOCollection.Builder.CreateIo(ioFamilyProfile, index, name))
					.Select(io => new DeviceIO(io, new Component[]
					{
						MonoCardIOCollection.Builder.CreateComponent(io)
					}))
					.ToArray();
			}

			private static Io CreateIo(IoFamilyProfile profile, int index, string name)
			{
				ushort number = (ushort)(index + 1);
				return new Io(profile.Slot, number, profile.IoStyle, name, Signals.Audio, 1);
			}

			private static Component CreateComponent(Io io)
			{
				// The only component is always number 1, labelled "1".
				return new Component(io, 1, "1", Signals.Audio, 1);
			}
		}

		private sealed class MonoIoNamer : CardIoNamer
		{
			public MonoIoNamer()
			{
			}

			protected override string GetIoName(int index)
			{
				// Numbering restarts on each card: index 0 gives "1" and index 17 gives "2".
				return (index % this.IOPerCard + 1).ToString(CultureInfo.InvariantCulture);
			}
		}
	}
}
