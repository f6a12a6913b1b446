namespace PRIRORA.DspIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using UtilsLib;

    /// <summary>
    ///     Maps a <see cref="CoreInput" />  of DSP audio to a global signal router.
    /// </summary>
    public sealed class RoutableDspCardInput : IDspSource
    {
        /// <summary>
        /// Keyed by the zero-based UId of the core input, while Get takes a one-based number.
        /// </summary>
        private static readonly Dictionary<int, RoutableDspCardInput> instances = new Dictionary<int, RoutableDspCardInput>();
        private readonly CoreInput coreInput;

        private RoutableDspCardInput(CoreInput coreInput)
        {
            PriroraAssert.Assert(coreInput != null, "coreInput != null");
            this.coreInput = coreInput;
            // The core input's event carries no slot, so the handler reads the current slot again
            // when the event fires.
            this.coreInput.OutputSlotChanged += this.OnCoreOutputSlotChanged;
        }

        /// <summary>
        ///     Occurs when [OutputSlotChanged].
        /// </summary>
        public event EventHandler<DspSlotEventArgs> OutputSlotChanged;

        /// <summary>
        ///     Creates the <see cref="RoutableDspCardInput" /> of each given DSP object that has none yet.
        /// </summary>
        /// <param name="coreInputs">Underlying DSP objects.</param>
        public static void Allocate(IEnumerable<CoreInput> coreInputs)
        {
            lock (instances)
            {
                foreach (var coreInput in coreInputs)
                {
                    if (!instances.ContainsKey(coreInput.UId))
                    {
                        instances.Add(coreInput.UId, new RoutableDspCardInput(coreInput));
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the instance of <see cref="RoutableDspCardInput" />    at a given index number from the underlying DSP object.
        /// </summary>
        /// <param name="dspInputNum">DSP input number.</param>
        /// <returns>
        ///     The <see cref="RoutableDspCardInput" />    instance if initialized, otherwise null.
        /// </returns>
        public static RoutableDspCardInput Get(int dspInputNum)
        {
            lock (instances)
            {
                // The input number is one-based. For example, Get(1) looks up key 0, and Get(0)
                // looks up key -1, which finds nothing.
                return instances.ContainsKey(dspInputNum - 1) ? instances[dspInputNum - 1] : null;
            }
        }

        /// <summary>
        ///     Gets the instance of <see cref="RoutableDspCardInput" />    at corresponding to an underlying DSP object.
        /// </summary>
        /// <param name="input">Underlying DSP object.</param>
        /// <returns>
        ///     The <see cref="RoutableDspCardInput" />    instance if initialized, otherwise null.
        /// </returns>
        public static RoutableDspCardInput Get(CoreInput input)
        {
            // UId is zero-based, so 1 is added to match the one-based Get.
            return Get(input.UId + 1);
        }

        /// <summary>
        ///     Gets the index.
        /// </summary>
        /// <value>
        ///     The index.
        /// </value>
        public int Index
        {
            get
            {
                return this.coreInput.UId;
            }
        }

        /// <summary>
        ///     Gets the point type.
        /// </summary>
        public RoutingPoint RoutingPoint
        {
            get
            {
                return RoutingPoint.InputPort;
            }
        }

        /// <summary>
        ///     Gets the route name.
        /// </summary>
        public string RouteName
        {
            get
            {
                return "Input";
            }
        }

        /// <summary>
        ///     Gets the object used for converting user-facing ports to internal indices.
        /// </summary>
        public SolraLor.ILabelsFormat FormatLabeller
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        ///     Retrieve the current, reserved DSP output slot number.
        /// </summary>
        /// <param name="outputSlot">the slot number (invalid if an error is returned).</param>
        /// <param name="leg">the leg; only leg 0 is valid.</param>
        /// <returns>true if successful.</returns>
        public bool GetDspOutputSlot(out int outputSlot, int leg = 0)
        {
            // DSP inputs do not have multiple legs
            if (leg == 0)
            {
                outputSlot = this.coreInput.OutputSlot;
                return true;
            }

            // For any leg other than 0, the default slot is returned together with false, so the
            // caller must check the result before using the value.
            outputSlot = this.coreInput.DefaultOutputSlot;
            return false;
        }

        /// <summary>
        ///     The number of input "legs" within a device.
        /// </summary>
        /// <returns>1.</returns>
        public int NumLegs()
        {
            return 1;
        }

        /// <summary>   Event queue for all listeners interested in NumLegsChanged events. </summary>
        public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged
        {
            // The leg count is fixed at 1 and never changes, so handlers are accepted but never
            // stored or raised.
            add
            {
            }

            remove
            {
            }
        }

        /// <summary>
        ///     Fires off an OutputSlotChanged event when the driver changes the output slot.
        /// </summary>
        /// <param name="e">The event args.</param>
        private void OnOutputSlotChanged(DspSlotEventArgs e)
        {
            this.OutputSlotChanged?.Invoke(this, e);
        }

        private void OnCoreOutputSlotChanged(object sender, EventArgs e)
        {
            // The leg is always 0, because this device has only one leg.
            this.OnOutputSlotChanged(new DspSlotEventArgs(0, this.coreInput.OutputSlot));
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{typeof(RoutableDspCardInput).Name} [{this.coreInput}] [point: {this.RoutingPoint}] [name: {this.RouteName}]";
        }
    }
}
