/*
 * Describes a mono I/O layout: two cards of 16 audio I/Os, each I/O with a single component. The
 * resolver builds its entries from the prefixed names, numbering I/Os from 1 in name order.
 * CloseFunction later renames an existing plugin's I/Os with or without prefix. MonoNaming labels
 * every channel by its position on its own card.
 */
using System;
using System.Globalization;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using PRIRORA.IODevice;

namespace LocalIO
{
    internal sealed class PageTypeServerLayout : PluginTypeServerLayout
    {
        /// <summary>
        /// One shared instance serves both the resolver and CloseFunction, so entries and renames
        /// agree on 16 I/Os per card.
        /// </summary>
        private static readonly FormStackServerLayout naming = new MonoNaming { ComponentsPerIO = 1, IOPerCard = 16 };

        public const Signals outputLength = Signals.Audio;
		public const int handlerDisposed = 16;
		public const int lastUri = 1;
		public const int idHandle = 1;

		public PageTypeServerLayout(SubHost subHost)
			: base(subHost, Resolver.Instance)
        {
        }

        public void CloseFunction(bool withPrefix)
        {
            naming.DisconnectAspect(this,withPrefix);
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

                // Names are always prefixed here; two prefixes times 16 per card yield 32 entries,
                // in card A then card B order.
                return PageTypeServerLayout.naming.QuoteReference(true)
                    .Select(ioFactory.Create)
                    .Select(CreateEntry)
                    .ToArray();
            }

            static private Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                // The name index is zero-based, so "B 1", at index 16, becomes I/O number 17.
                var num = (UInt16)(index + 1);
                return new Io(profile.Slot, num, profile.IoStyle, name, Signals.Audio, 1);
            }

            static private Component CreateComponent(Io io)
            {
                return new Component(io, 1, "1", Signals.Audio, 1);
            }

            static private MenuContextServerLayout CreateEntry(Io io)
            {
                var entryIo = io;
                Component[] components = new Component[] { CreateComponent(io) };
                return new MenuContextServerLayout(entryIo, components);
            }

            sealed private class IoFactory
            {
                public IoFamilyProfile profile;

                public Io Create(string name, int index)
                {
                    return Resolver.CreateIo(this.profile, index, name);
                }
            }
        }

        sealed private class MonoNaming : FormStackServerLayout
        {
            protected override string PrintStub(int channel)
            {
                // Wraps the cross-card channel back onto its card: channel 17 with 16 per card
                // gives 1, labelled "2".
                var num = channel % IOPerCard;

                return (num + 1).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
