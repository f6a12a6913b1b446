/*
 * Describes a stereo layout: two cards with four I/Os each, every I/O a pair of audio components.
 * PairNaming labels I/Os as channel pairs like "1/2". The resolver numbers I/Os from 1 in name
 * order and gives each I/O two components named after the pair's channels. CloseFunction reapplies
 * the same names to an existing plugin.
 */
using System;
using System.Globalization;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using PRIRORA.IODevice;

namespace LocalIO
{
    internal sealed class ProcessLayoutServerLayout : PluginTypeServerLayout
    {
		private static readonly FormStackServerLayout naming = new PairNaming { ComponentsPerIO = 2, IOPerCard = 4 };

		public const Signals outputLength = Signals.Audio;
		public const int handlerDisposed = 2 * 2;
		public const int lastUri = 2;
		public const int idHandle = 1;

		public ProcessLayoutServerLayout(SubHost subHost)
            : base(subHost, Resolver.Instance)
        {
        }

        public void CloseFunction(bool withPrefix)
        {
            naming.DisconnectAspect(this, withPrefix);
        }

        static private int FirstChannelOfPair(int pairIndex)
        {
            // Pairs wrap every four per card, so pair index 5 is pair 1 on its card and starts at
            // channel 3.
            var pairOnCard = pairIndex % 4;
            return (pairOnCard * 2) + 1;
        }

        sealed private class Resolver : ClientResolverServerLayout
        {
            private Resolver()
            {
            }

            static public readonly Resolver Instance = new Resolver();

            public override MenuContextServerLayout[] BuildAddin(IoFamilyProfile profile)
            {
                var ioFactory = new IoFactory { profile = profile };

                return naming.QuoteReference(true)
                    .Select(ioFactory.Create)
                    .Select(CreateEntry)
                    .ToArray();
            }

            static private Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                // A zero-based name index of 4, the first pair of card B, becomes I/O number 5.
                var num = (UInt16)(index + 1);
                return new Io(profile.Slot, num, profile.IoStyle, name, Signals.Audio, 1);
            }

            static private Component[] CreateComponents(Io io)
            {
                var componentFactory = new ComponentFactory { io = io };

                // Undoes the +1 from CreateIo: I/O 5 gives pair index 4, which wraps to pair 0
                // with first channel 1, so its components are named "1" and "2".
                var pairIndex = io.Index - 1;
                componentFactory.firstChannel = FirstChannelOfPair(pairIndex);

                return Enumerable.Range(0, 2)
                    .Select(componentFactory.CreateNumbering)
                    .Select(componentFactory.Create)
                    .ToArray();
            }

            static private MenuContextServerLayout CreateEntry(Io io)
            {
                return new MenuContextServerLayout(io, ProcessLayoutServerLayout.Resolver.CreateComponents(io));
            }

            sealed private class IoFactory
            {
                public IoFamilyProfile profile;

                public Io Create(string name, int index)
                {
                    return ProcessLayoutServerLayout.Resolver.CreateIo(this.profile, index, name);
                }
            }

            sealed private class ComponentFactory
            {
                public int firstChannel;
                public Io io;

                public DriveOptionsServerLayout<UInt16, string> CreateNumbering(int offset)
                {
                    // Component numbers stay 1 and 2 on every I/O, while the names carry the
                    // channel numbers, for example "3" and "4" when the first channel is 3.
                    return new DriveOptionsServerLayout<ushort, string>((UInt16)(offset + 1), (this.firstChannel + offset).ToString(CultureInfo.InvariantCulture));
                }

                public Component Create(DriveOptionsServerLayout<UInt16, string> numbering)
                {
                    return new Component(io, numbering.componentNumber, numbering.name, Signals.Audio, 1);
                }
            }
        }

        sealed private class PairNaming : FormStackServerLayout
        {
			protected override string PrintStub(int channel)
			{
				var num = FirstChannelOfPair(channel);

				// Channel 1 gives first channel 3 and the label "3/4"; channel 4 wraps and gives
				// "1/2".
				return string.Format("{0}/{1}", num, num + 1);
			}
        }
    }
}
