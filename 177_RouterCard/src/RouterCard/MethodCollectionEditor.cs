namespace RouterCard
{
    using System;
    using System.Linq;

    using PRIRORA.GpiIO;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Input part of a router gpio driver
    /// </summary>
    internal sealed class RouterGpiDriver : InputDriverBase
    {
        /// <summary>
        /// Owner the markers are attached to; Index reads its NetIO, which must be a Domain or the
        /// cast throws.
        /// </summary>
        private readonly DeviceIO                   _parent;
        /// <summary>
        /// Marker at position i backs input line i + 1; the array length fixes the line count
        /// passed to the base.
        /// </summary>
        private readonly DeviceParameter<Boolean>[] _streamMarkers;

        /// <summary>
        /// initializes a new instance of <see cref='RouterGpiDriver'/> class 
        /// </summary>
        /// <param name="parent">hardware parent</param>
        /// <param name="streamMarkers">stream markers</param>
        public RouterGpiDriver(DeviceIO parent, DeviceParameter<Boolean>[] streamMarkers)
            : base(streamMarkers.Length)
        {
            _parent        = parent;
            _streamMarkers = streamMarkers;

            // attach parameters
            parent.AttachParameters(streamMarkers.Cast<DeviceParameter>().ToArray());

            // subscribe events
            foreach (var marker in _streamMarkers)
            {
                // Any single marker change rebuilds and reports every line, not only the one that
                // changed.
                marker.ValueUpdated += OnStreamMarkerUpdated;
            }
        }

        /// <summary>
        /// gets this gpi driver parent object
        /// </summary>
        public DeviceIO Parent => _parent;

        /// <summary>
        /// gets routei domain number
        /// </summary>
        public override int Index => ((Domain)Parent.NetIO).Index;

        /// <summary>
        /// occurs when stream marker changed
        /// </summary>
        private void OnStreamMarkerUpdated(Object sender, ParameterValueEventArgs<Boolean> e)
        {
            // States are rebuilt from all markers each time, so the order of updates does not
            // matter.
            ApplyStates(PrepareStates());
        }

        /// <summary>
        /// prepares gpio states
        /// </summary>
        private GpioCollection PrepareStates()
        {
            // A set marker reads as Release, a cleared one as Prepare; line numbers start at 1, so
            // three markers give lines 1, 2 and 3.
            var states = _streamMarkers.Select(marker => marker.FormattedValue ? Gpio.State.Release : Gpio.State.Prepare).Select((state, index) => new Gpio(index + 1, state));
            return new GpioCollection(states.ToList());
        }
    }

    /// <summary>
    /// Output part of a router gpio driver
    /// </summary>
    internal sealed class RouterGpoDriver : OutputDriverBase
    {
        /// <summary>
        /// Same one-based mapping as the input side: marker i drives output line i + 1.
        /// </summary>
        private readonly DeviceIO                   _parent;
        private readonly DeviceParameter<Boolean>[] _streamMarkers;

        /// <summary>
        /// initializes a new instance of <see cref='RouterGpoDriver'/> class 
        /// </summary>
        /// <param name="parent">hardware parent</param>
        /// <param name="streamMarkers">stream markers parameters</param>
        public RouterGpoDriver(DeviceIO parent, DeviceParameter<Boolean>[] streamMarkers)
            : base(streamMarkers.Length)
        {
            _parent        = parent;
            _streamMarkers = streamMarkers;

            // attach parameters
            parent.AttachParameters(streamMarkers.Cast<DeviceParameter>().ToArray());
        }

        /// <summary>
        /// gets this gpi driver parent object
        /// </summary>
        public DeviceIO Parent => _parent;

        /// <summary>
        /// gets routei domain number
        /// </summary>
        public override int Index => ((Domain)Parent.NetIO).Index;

        /// <summary>
        /// requests the state changes 
        /// </summary>
        protected override void UpdateHardware()
        {
            // Null entries in the state list are skipped.
            foreach (Gpio gpio in States.GpioList.WhereNotNull())
            {
                // Line numbers are one-based, so line 1 writes marker 0.
                Int32 num = gpio.Number - 1;
                // Lines outside 1 to the marker count, including 0 and negatives, are ignored
                // instead of throwing.
                if (num >= 0 && num < _streamMarkers.Length)
                {
                    // Release requests true and every other state requests false, mirroring the
                    // input mapping.
                    _streamMarkers[num].RequestSet(gpio.Status == Gpio.State.Release);
                }
            }
        }
    }
}
