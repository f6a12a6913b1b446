/*
 * Holds filter settings, namely an I/O style fixed at construction and settable signal, layer and
 * tag filters, and offers three predicates that test a NetEntity against them. The predicates are
 * independent: NavigateConfig checks layers, FindDrive checks tags and SaveStore checks carried
 * signals, so a caller combines them as needed.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Filter options that select network entities by layers, tags and
    /// carried signals for a given I/O style.
    /// </summary>
    public class EmulatorStreamServerLayout : StubInfoServerLayout
    {
        private readonly IoStyle
            ioStyle;

        private Signals
            carriedSignals;

        private Layers
            layerFilter;

        private String[]
            tagFilters;

        public EmulatorStreamServerLayout(IoStyle ioStyle)
        {
            this.ioStyle = ioStyle;
        }

        public IoStyle EnableMemory
        {
            get
            {
                return ioStyle;
            }
        }

        public Signals CarriedSignals
        {
            get
            {
                return carriedSignals;
            }
            set
            {
                carriedSignals = value;
            }
        }

        public Layers LayerFilter
        {
            get
            {
                return layerFilter;
            }
            set
            {
                layerFilter = value;
            }
        }

        public String[] TagFilters
        {
            get
            {
                return tagFilters;
            }

            set
            {
                tagFilters = value;
            }
        }

        /// <summary>
        /// Passes the entity's layers and LayerFilter to HasBitFlag. Unlike the other two
        /// predicates, this one has no early accept when its filter is unset.
        /// </summary>
        public Boolean NavigateConfig(
            NetEntity entity)
        {
            return entity.Layers.HasBitFlag(LayerFilter);
        }

        public Boolean FindDrive(
            NetEntity entity)
        {
            // A null TagFilters accepts every entity. An empty array is not treated specially and
            // goes to HasTags like any other array.
            return ReferenceEquals(
                TagFilters,
                null) ||
                   entity.HasTags((IEnumerable<String>)TagFilters);
        }

        public Boolean SaveStore(
            NetEntity entity)
        {
            // An entity that does not implement ICarriesSignals passes, and so does any entity
            // when CarriedSignals is Signals.None. HasBitFlag is called only when both a carrier
            // and a filter exist.
            ICarriesSignals signalCarrier;
            signalCarrier = entity as ICarriesSignals;
            if (signalCarrier == null)
                return true;

            Signals signals;
            signals = CarriedSignals;
            if (signals == Signals.None)
                return true;

            return signalCarrier.CarriedSignals.HasBitFlag(
                signals);
        }
    }
}
