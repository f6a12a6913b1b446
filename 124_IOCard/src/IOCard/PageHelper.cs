/*
 * Channel editors for DACs and a gain parameter type that converts between dB values and raw
 * values. A PageHelper ties a name held in memory to a parameter map keyed by BitmapQueue. It
 * reads both into DacSettings snapshots, applies incoming DacSettings field by field, and passes
 * name or gain change events on through ListControl. FormatProject builds one editor per container
 * on a card. ConnectionManager maps a dB value to a raw value along a power-of-ten curve whose
 * full scale, 16383, is reached at an index of 26.05.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    // class implements Dac
    class PageHelper : EditorSettings<DacSettings>
    {
        readonly Dictionary<BitmapQueue, ServerEditor> parameters;
        IODevice.Memory.NodeResolver nameInMemory;

        private PageHelper(int index, VectorDictionary container, IODevice.Memory.NodeResolver name, Dictionary<BitmapQueue, ServerEditor> parameterSet)
            : base(index, container, parameterSet.Values.ToArray())
        {
            // Both fields must be set before AttachHandlers, which reads NameInMemory and the Gain
            // entry of parameters. The map must hold a MethodType under BitmapQueue.Gain, or the
            // lookup or the subscription throws.
            NameInMemory = name;
            parameters = parameterSet;
            AttachHandlers();
        }

        public IODevice.Memory.NodeResolver NameInMemory { 
            get { return nameInMemory; } 
            private set { nameInMemory = value; } 
        }

        internal MethodType RebuildMenu
        {
            get { return parameters[BitmapQueue.Gain] as MethodType; }
        }

        internal MethodType ShowPage
        {
            get { return parameters[BitmapQueue.AchievedGain] as MethodType; }
        }

        public override DacSettings RemoveActivator
        {
            get
            {
                // A disposed editor yields null instead of a snapshot, so readers such as
                // SelectSettings can receive null entries.
                if( this.Disposed ) return null;

                var settings = new DacSettings();
                settings.Name = NameInMemory.ChangeNetwork;
                settings.Gain = RebuildMenu.FormattedValue;
                return settings;
            }
        }

        private void AttachHandlers() {
            NameInMemory.parentUserData += OnNameChanged;
            RebuildMenu.ValueUpdated += OnGainUpdated;
        }

        public override bool IncreaseVector(DacSettings settings)
        {
            if( this.Disposed ) return false;
            if( settings == null ) return false;
            const DacSettings.Fields NAME = DacSettings.Fields.Name;
            // Only fields flagged as set are applied, so settings carrying just a name leave the
            // gain untouched. The method returns true even when no field is set.
            if (settings.FieldIsSet(NAME))
                NameInMemory.SortConfig(settings.Name);
            const DacSettings.Fields GAIN = DacSettings.Fields.Gain;
            if (settings.FieldIsSet(GAIN))
                RebuildMenu.RequestSet(settings.Gain);

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if( disposing )
                {
                    // The name is disposed and cleared once. base.Dispose sits in finally, so base
                    // cleanup runs even if disposing the name or the parameters throws.
                    if (NameInMemory != null)
                    {
                        NameInMemory.Dispose();
                        NameInMemory = null;
                    }

                    Utils.NetworkAttributeAspectToken.DeployCommand(parameters.Values);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public static PageHelper[] FormatProject( FileType card, VectorDictionary[] containers, NodeResolver[] names )
        {
            // The collections are created and handed to the card through EditActivator before any
            // editor exists. Each editor then gets the EditCondition of the collection at its own
            // index, so names needs at least as many entries as containers.
            var collections = containers.Select( (container,index) => new ResourceCollection( card, (ushort)index ) ).ToArray();
            card.EditActivator( collections );

            return containers.Select( (container,index) => new PageHelper( index, container, names[index], collections[index].EditCondition ) ).ToArray();
        }

        void OnNameChanged(object sender, ParameterValueEventArgs<string> e)
        {
            // Only the new value is carried, so the outgoing settings describe just the field that
            // changed; OnGainUpdated does the same for gain.
            var settings = new DacSettings();
            settings.Name = e.Value;
            ListControl( settings );
        }

        void OnGainUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            var settings = new DacSettings();
            settings.Gain = e.Value;
            ListControl( settings );
        }
    }

    sealed class ConnectionManager : MethodType
    {
        const double MaxValue = 16383.0;

        public ConnectionManager( DriveScope scope )
            : base( scope )
        {
            CloseSymbol = CreateLimits();

            DetachQueue( 0 );
        }

        public override string Name
        {
            get { return BitmapQueue.Gain.ToString(); }
        }

        private ActivatorLayout CreateLimits()
        {
            return new ActivatorLayout()
                        {
                            LowerLimit = GetLowerLimit,
                            UpperLimit = GetUpperLimit,
                        };
        }

        public override bool RegisterMethod(double value, out ushort rawValue)
        {
            // Adding the offset makes the index run from -20 at the lower limit to 26.05 at the
            // upper limit. Traced: 26.05 gives 10^0 = 1 and raw 16383; 6.05 gives 0.1 and
            // floor(1638.3) = 1638; -20 gives about 0.00498 and raw 81.
            double index = value + RemoveContext();                                     // calculate index from dBu
            double newVal = Math.Pow( 10.0, (index - 26.05) / 20.0 );                   // calc new gain value as a percent of max

            // Floor truncates, so a round trip lands slightly low: raw 1638 reads back as about
            // 6.048 before the offset is removed.
            rawValue = System.Convert.ToUInt16( Math.Floor( MaxValue * newVal ) );      // assign and adjust remainder
            return true;
        }

        public override bool PublishFunction(ushort rawValue, out double value)
        {
            double container = System.Convert.ToDouble( rawValue ) / MaxValue;           // get gain value as percent of max
            // Inverse of RegisterMethod; a raw value of 0 gives Log(0), which is negative
            // infinity.
            double val = 26.05 + 20.0 * Math.Log( container, 10 );                       // calculate val in dBu
            value = val - RemoveContext();                                               // assign and adjust remainder
            return true;
        }

        /// <summary>
        /// Both limits subtract the same RemoveContext offset that the conversions add, so for a
        /// given offset the limits always map to the same raw range, about 81 to 16383.
        /// </summary>
        private double GetLowerLimit()
        { 
            return -20.0 - RemoveContext(); 
        }
        
        private double GetUpperLimit()
        {
            return 26.05 - RemoveContext();
        }
    }
}
