/*
 * Builds and names RENSAVIA card IOs. The Builder creates one DeviceIO per prefixed name from the
 * shared Namer, each carrying two components whose short labels come from the component labeller.
 * ApplyNames rewrites IO names through the same Namer. GetFirstChannel is shared by naming and
 * component creation, so both derive the same channel pair for an IO.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;

namespace PRIRORA.LocalIO
{
	/// <summary>
	/// Each RENSAVIA card carries four stereo IOs with two mono components each, so one card spans eight
	/// channels.
	/// </summary>
	internal sealed class RensaviaCardIOCollection : DeviceIOCollection
	{
		public const Signals Signal = Signals.Audio;

		public const int IosPerCard = 4;

		public const int ComponentsPerIo = 2;

		public const int SignalWidth = 1;

		private static readonly CardIoNamer Namer = new RensaviaIoNamer()
		{
			ComponentsPerIO = 2,
			IOPerCard = 4
		};

		private static readonly ILabelsComponents ComponentLabeller = new RensaviaComponentLabeller();

		public RensaviaCardIOCollection(SubHost subHost) : base(subHost, RensaviaCardIOCollection.Builder.Instance)
		{
		}

		public void ApplyNames(bool includePrefix)
		{
			RensaviaCardIOCollection.Namer.ApplyNames(this, includePrefix);
		}

		/// <summary>
		/// The 4 and 2 match IosPerCard and ComponentsPerIo: index 0 gives 1, index 3 gives 7, and
		/// index 4 starts the next card at 1 again.
		/// </summary>
		private static int GetFirstChannel(int index)
		{
			return index % 4 * 2 + 1;
		}

		private sealed class Builder : DeviceIOBuilder
		{
			public static readonly RensaviaCardIOCollection.Builder Instance = new RensaviaCardIOCollection.Builder();

			private Builder()
			{
			}

			public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
			{
				return RensaviaCardIOCollection.Namer.GetNames(true)
					.Select((name, index) => RensaviaCardIOCollection.Builder.CreateIo(ioFamilyProfile, index, name))
					.Select(io => new DeviceIO(io, RensaviaCardIOCollection.Builder.CreateComponents(io)))
					.ToArray();
			}

			private static Io CreateIo(IoFamilyProfile profile, int index, string name)
			{
				ushort number = (ushort)(index + 1);
				return new Io(profile.Slot, number, profile.IoStyle, name, Signals.Audio, 1);
			}

			private static Component[] CreateComponents(Io io)
			{
				// Treats the Io number as one-based, matching the index + 1 given in CreateIo, to
				// recover the running index.
				int index = io.Index - 1;
				int firstChannel = RensaviaCardIOCollection.GetFirstChannel(index);
				// For index 5 the first channel is 3, so components 1 and 2 take the short labels
				// for channels 3 and 4.
				return Enumerable.Range(0, 2)
					.Select(offset => new { componentNumber = (ushort)(offset + 1), name = RensaviaCardIOCollection.ComponentLabeller.GetShortLabel(firstChannel + offset) })
					.Select(label => new Component(io, label.componentNumber, label.name, Signals.Audio, 1))
					.ToArray();
			}
		}

		private sealed class RensaviaIoNamer : CardIoNamer
		{
			public RensaviaIoNamer()
			{
			}

			protected override string GetIoName(int index)
			{
				int firstChannel = RensaviaCardIOCollection.GetFirstChannel(index);
				// Names an IO by its channel pair, for example "3/4" for index 1.
				return string.Format("{0}/{1}", firstChannel, firstChannel + 1);
			}
		}
	}
}
