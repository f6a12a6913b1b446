using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;

namespace RouterCard
{
    /// <summary>
    /// GPI <see cref="InputDriverBase"/> implementation for a Madi device I/O.
    /// </summary>
    sealed internal class DialogInfoActivityService : InputDriverBase
    {
        #region Fields

        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] gpis;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogInfoActivityService"/> class.
        /// </summary>
        /// <param name="deviceIO">The device I/O.</param>
        /// <param name="gpis">The GPI parameters, one per source.</param>
        public DialogInfoActivityService(DeviceIO deviceIO, DeviceParameter<bool>[] gpis)
            : base(gpis.Length)
        {
            this.deviceIO = deviceIO;
            this.gpis = gpis;
            // Parameters are attached before handlers are added, so attaching causes no state
            // update through this driver.
            deviceIO.AttachParameters(gpis.Cast<DeviceParameter>().ToArray());

            foreach (var gpi in this.gpis)
            {
                // Any change to one GPI rebuilds and applies the states of all GPIs, not only the
                // one that changed.
                gpi.ValueUpdated += OnGpiValueUpdated;
            }
        }

        #endregion

        /// <summary>
        /// Gets the device I/O.
        /// </summary>
        /// <value>
        /// The device I/O.
        /// </value>
        public DeviceIO ReduceSymbol
        {
            get { return deviceIO; }
        }

        /// <summary>
        /// Gets the index of the device I/O.
        /// </summary>
        /// <value></value>
        public override Int32 Index
        {
            get { return (int)ReduceSymbol.NetIO.Index; }
        }

        private void OnGpiValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            ApplyStates(BuildGpioCollection());
        }

        private GpioCollection BuildGpioCollection()
        {
            // GPI numbers start at 1, so the first parameter becomes GPI 1; true maps to High and
            // false to Low.
            return new GpioCollection(gpis.Select(gpi => gpi.FormattedValue ? Gpio.State.High : Gpio.State.Low)
                .Select((state, index) => new Gpio((int)index + 1, state)).ToList());
        }
    }
}
