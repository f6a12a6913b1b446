/*
 * Supplies the Io for one pair on a slot and hands out one domains provider per channel of the
 * pair. An Io already stored at the pair's nested address is reused and renamed to the expected
 * name. Otherwise a new Io is created together with one Component per number in the pair. Each
 * provider from GetDomainsProvider exposes the shared Io together with a single one of those
 * Components.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Provides one RENSAVIA pair's Io with exactly two components, reusing a pair already present on
    /// the slot.
    /// </summary>
    public class RensaviaAudioChannelDomainsProvider
    {
        private readonly Io Io;
        private readonly Component[] Components;

        public RensaviaAudioChannelDomainsProvider(Slot slot, uint pairNumber, NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle, uint summingCount = 1)
        {
            // The pair number is narrowed to 16 bits both for this address and for a newly created
            // Io.
            var ioAddress = slot.Address.CreateNested((UInt16)pairNumber, ioStyle);

            var expectedIoName = RensaviaAudioHelpers.ConvertPairNumberToName(pairNumber);

            // Try and locate the Pair of named Components
            var existingIo = slot.Get(ioAddress) as Io;
            if (existingIo != null)
            {
                Io = existingIo;
                Io.Name = expectedIoName;

                // Sorting by component address makes index 0 the lowest-numbered component,
                // whatever order SubDomains returns. Any subdomain that is not a Component makes
                // Cast throw.
                Components = Io.SubDomains.Cast<Component>().OrderBy(component => component.Address.Component).ToArray();

                // A recovered Io must hold exactly two components. Both more and fewer are
                // rejected rather than partly used.
                if (Components.Length != 2)
                {
                    throw new ApplicationException(string.Format("Recovered incorrect number of RENSAVIA audio channel components (got {0}, expected 2).", Components.Length));
                }
            }
            else
            {
                Io = new Io(slot, (ushort)pairNumber, ioStyle, expectedIoName, Signals.Audio, summingCount);
                // This must run after Io is assigned, because the factory lambda reads the Io
                // field for the parent, the signals and the name.
                Components = CreateComponents(summingCount);
            }
        }

        private Component[] CreateComponents(uint summingCount)
        {            
            var createComponent = new Func<ushort, Component>(channelNumber =>
                new Component(Io, channelNumber, RensaviaAudioHelpers.ConvertNumberInPairToName(channelNumber), Io.CarriedSignals, summingCount));
            // Each entry of NumbersInPair yields one Component, named from its number and carrying
            // the summing count.
            return RensaviaAudioHelpers.NumbersInPair.Select(createComponent).ToArray();
        }

        public IProvidesChannelDomains GetDomainsProvider(int numberInPair)
        {
            // numberInPair is 1-based: 1 selects Components[0] and 2 selects Components[1]. A
            // value of 0 or 3 throws IndexOutOfRangeException.
            return new ChannelDomainsProvider(Io, Components[numberInPair - 1]);
        }

        /// <summary>
        /// Presents one channel as the shared pair Io plus a one-element Components array, so all
        /// channels of a pair report the same Io.
        /// </summary>
        private class ChannelDomainsProvider : IProvidesChannelDomains
        {
            public Io Io { get; private set; }
            public Component[] Components { get; private set; }

            public ChannelDomainsProvider(Io io, Component component)
            {
                Io = io;
                Components = new Component[] { component };
            }
        }
    }
}
