namespace PRIRORA.DspIO
{
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using UtilsLib;

    /// <summary>
    ///     Maps a <see cref="CoreOutput" />  of DSP audio to a global signal router.
    /// </summary>
    public sealed class RoutableDspCardOutput : IDspDest
    {
        /// <summary>
        ///     The invalid slot number.
        /// </summary>
        public const int InvalidSlotNumber = -1;

        /// <summary>
        /// Keyed by the zero-based UId of the core output; Get takes a one-based number.
        /// </summary>
        private static readonly Dictionary<int, RoutableDspCardOutput> instances = new Dictionary<int, RoutableDspCardOutput>();
        private readonly CoreOutput coreOutput;

        private RoutableDspCardOutput(CoreOutput coreOutput)
        {
            this.coreOutput = coreOutput;
        }

        /// <summary>
        ///     Creates the <see cref="RoutableDspCardOutput" /> of each given DSP object that has none yet.
        /// </summary>
        /// <param name="coreOutputs">Underlying DSP objects.</param>
        public static void Allocate(IEnumerable<CoreOutput> coreOutputs)
        {
            lock (instances)
            {
                foreach (var coreOutput in coreOutputs)
                {
                    if (!instances.ContainsKey(coreOutput.UId))
                    {
                        instances.Add(coreOutput.UId, new RoutableDspCardOutput(coreOutput));
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the instance of<see cref="RoutableDspCardOutput" />    at a given index number from the underlying DSP object.
        /// </summary>
        /// <param name="dspOutputNum">DSP output number.</param>
        /// <returns>
        ///     The <see cref="RoutableDspCardOutput" />    instance if initialized, otherwise null.
        /// </returns>
        public static RoutableDspCardOutput Get(int dspOutputNum)
        {
            lock (instances)
            {
                // One-based lookup: Get(1) reads key 0.
                return instances.ContainsKey(dspOutputNum - 1) ? instances[dspOutputNum - 1] : null;
            }
        }

        /// <summary>
        ///     Gets the instance of <see cref="RoutableDspCardOutput" />    at a given index number from the underlying DSP object.
        /// </summary>
        /// <param name="output">Underlying DSP object</param>
        /// <returns>
        ///     The <see cref="RoutableDspCardOutput" />    instance if initialized, otherwise null.
        /// </returns>
        public static RoutableDspCardOutput Get(CoreOutput output)
        {
            return Get(output.UId + 1);
        }

        /// <summary>
        ///     Gets the total number of ports.
        /// </summary>
        public static int Total
        {
            get
            {
                // Total and All read the dictionary without taking the lock that Get uses.
                return instances.Count;
            }
        }

        /// <summary>
        ///     Gets all the <see cref="RoutableDspCardOutput" /> instances.
        /// </summary>
        public static IEnumerable<RoutableDspCardOutput> All
        {
            get
            {
                return instances.Values;
            }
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
                return this.coreOutput.UId;
            }
        }

        /// <summary>
        ///     Gets the point type.
        /// </summary>
        public RoutingPoint RoutingPoint
        {
            get
            {
                return RoutingPoint.OutputPort;
            }
        }
        /// <summary>
        ///     Makes a route from a specified route slot to the output index specified in the constructor.
        /// </summary>
        /// <param name="inputSlot">
        ///     Input slot number.
        /// </param>
        /// <param name="leg">
        ///     The leg to make the route within.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the route was successfully applied, <c>false</c> otherwise.
        /// </returns>
        public bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            if (leg == 0)
            {
                // Only leg 0 exists. Setting InputRoute applies the slot straight away, and any
                // leg other than 0 returns false with no change.
                this.coreOutput.InputRoute = inputSlot;
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Resets the DSP input route back to the appropriate route based on position in DSP slot table.
        /// </summary>
        /// <param name="leg">
        ///     The leg to clear the route within.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the reset was successful, <c>false</c> otherwise.
        /// </returns>
        public bool ClearInputRoute(int leg = 0)
        {
            // Short-circuit: ResetInputRoute is called only for leg 0.
            return leg == 0 && this.coreOutput.ResetInputRoute();
        }

        /// <summary>
        ///     Gets the route name.
        /// </summary>
        public string RouteName
        {
            get
            {
                return "Output";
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
        ///     The number of input "legs" within a device.
        /// </summary>
        /// <returns>1.</returns>
        public int NumLegs()
        {
            return 1;
        }

        /// <summary>
        ///     Gets the current input slot that is feeding an output (for an input leg).
        /// </summary>
        /// <param name="slotNum">The Slot Number</param>
        /// <param name="leg">
        ///     The leg to get the feed slot.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the slot number is valid <c>false</c> otherwise.
        /// </returns>
        public bool GetInputFeedSlot(out int slotNum, int leg = 0)
        {
            if (leg == 0)
            {
                // Leg 0 always reports success, even if InputRoute holds no valid slot.
                slotNum = this.coreOutput.InputRoute;
                return true;
            }

            // For any other leg, InvalidSlotNumber (-1) is given together with false.
            slotNum = InvalidSlotNumber;
            return false;
        }

        event System.EventHandler<PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs> PRIRORA.RoutingEngine.IO.IHasLegs.NumLegsChanged
        {
            // Explicit implementation with no-op accessors, because the leg count is fixed at 1.
            add { }

            remove { }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return typeof(RoutableDspCardOutput).Name + $" [{this.coreOutput}] [point: {this.RoutingPoint}] [name: {this.RouteName}]";
        }
    }
}
