/*
 * Base class for bulk I/O cards that own a fixed set of primary ports and optionally secondary
 * ports, and sets itself as HostCard on each. It builds redundant port pairs from the primaries
 * when ServerOptions.DetachMenu returns true and reports the card configuration from the primary
 * ports only. Port state follows the card: an IsActive change copies ChangeComponent to every
 * port, and an IsFitted change recomputes each port's ViewResource through the overridable
 * PortShouldBeFitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    public abstract class BulkIOCard : IconList
    {
        readonly PrimaryPort[] primaryPorts;
        readonly SecondaryPort[] secondaryPorts;
        readonly RedundantPortPair[] redundantPortPairs;
        readonly int cardIndex;
        AssignerRegularity regularity;

        /// <summary>
        /// Used alone, this constructor leaves secondaryPorts null, which SecondaryPorts turns into
        /// an empty sequence.
        /// </summary>
        protected BulkIOCard(int index, IEnumerable<PrimaryPort> ports)
        {
            cardIndex = index;
            primaryPorts = ports.ToArray();

            foreach (PrimaryPort entry in primaryPorts)
                entry.HostCard = this;

            // When this returns false redundantPortPairs stays null and RedundantPortPairs yields
            // an empty sequence.
            if (ServerOptions.DetachMenu(primaryPorts))
                redundantPortPairs = RedundantPortPair.Build(primaryPorts);
        }

        protected BulkIOCard(int index, IEnumerable<PrimaryPort> primaryPorts, IEnumerable<SecondaryPort> secondaryPorts)
          : this(index, primaryPorts)
        {
            // Secondary ports are assigned only after the chained constructor finishes, so during
            // that constructor SecondaryPorts is empty.
            this.secondaryPorts = secondaryPorts.ToArray();

            foreach (SecondaryPort secondaryPort in this.secondaryPorts)
                secondaryPort.HostCard = this;
        }

        public abstract string ShortClassification { get; }

        public int Index
        {
            get { return cardIndex; }
        }

        public AssignerRegularity Regularity
        {
            get
            {
                return regularity;
            }
            protected set
            {
                regularity = value;
            }
        }

        public CardConfiguration Configuration
        {
            get
            {
                PrimaryPort[] ports = this.primaryPorts;
                PortConfiguration[] portConfigurations = ports.Select(port => port.Configuration).ToArray();
                return new CardConfiguration(Index, EnableFunction, portConfigurations);
            }
        }

        public IEnumerable<BulkIOPort> Ports
        {
            get { return ActivatorLayoutPaneSite.LoadMenuItem<BulkIOPort>(new IEnumerable<BulkIOPort>[] { PrimaryPorts, SecondaryPorts }); }
        }

        public IEnumerable<PrimaryPort> PrimaryPorts
        {
            get { return primaryPorts; }
        }

        public IEnumerable<SecondaryPort> SecondaryPorts
        {
            get
            {
                SecondaryPort[] ports = this.secondaryPorts;

                if (ports == null)
                    return Enumerable.Empty<SecondaryPort>();

                return ports;
            }
        }

        public IEnumerable<RedundantPortPair> RedundantPortPairs
        {
            get
            {
                if (redundantPortPairs == null)
                    return Enumerable.Empty<RedundantPortPair>();

                return redundantPortPairs;
            }
        }

        public PrimaryPort GetPrimaryPort(uint zeroBasedPortIndex)
        {
            // The unsigned index rules out negative values; an index past the end returns
            // default(PrimaryPort) instead of throwing.
            if (zeroBasedPortIndex >= primaryPorts.Length)
                return default(PrimaryPort);

            return primaryPorts[zeroBasedPortIndex];
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();

            // The base handler runs first, then every primary and secondary port takes
            // ChangeComponent as its IsActive.
            bool allPortsAreActive = ChangeComponent;

            foreach (BulkIOPort port in Ports)
                port.IsActive = allPortsAreActive;
        }

        protected override void HandleIsFittedChanged()
        {
            base.HandleIsFittedChanged();
            RefreshAllPortIsFittedStates();
        }

        protected virtual bool PortShouldBeFitted(BulkIOPort port)
        {
            // By default a port is fitted exactly when the card's ViewResource is set; subclasses
            // may only narrow this by calling here first.
            return ViewResource;
        }

        protected void RefreshAllPortIsFittedStates()
        {
            foreach (BulkIOPort port in Ports)
                port.ViewResource = PortShouldBeFitted(port);
        }

        public override string ToString()
        {
            string classification = ShortClassification;
            string function = EnableFunction;

            // Example: classification "BLII" with function "A" gives "BLII A"; a null or empty
            // function gives just "BLII".
            if (!String.IsNullOrEmpty(function))
                classification += " " + function;

            return classification;
        }
    }
}
