using System;

using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Parent of all emulator helper types that can interface with the solution.
    /// Emulator helper is a solution state item.
    /// </summary>
    internal abstract class EmulatorHelper: SolutionQueue, IDspSource, IRoutable, IIndexed<int>, IHasLegs
    {
        #region Construction

        /// <summary>
        /// Initializes an new instance of the <see cref="EmulatorHelper"/> class.
        /// </summary>
        /// <param name="formatCategory">The format category.</param>
        protected EmulatorHelper(MonitorSectionFormatCategory formatCategory) : base(formatCategory)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the index of this <see cref="EmulatorHelper"/>.
        /// </summary>
        /// <value>The index of this <see cref="EmulatorHelper"/>.</value>
        public int Index
        {
            // Index is zero until the owner assigns it through the internal setter; nothing here
            // checks it for range or uniqueness.
            get { return index; }
            internal set
            {
                index = value;
            }
        }

        /// <summary>
        /// Gets the routing point.
        /// </summary>
        /// <value>The routing point.</value>
        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get
            {
                // Emulator helpers always act as routing inputs, whatever the derived type; the
                // value is fixed and not stored.
                return RoutingAssignerArgs.RoutingPoint.Input;
            }
        }

        #endregion

        #region Public Abstract Properties

        /// <summary>
        /// Gets the name of this <see cref="EmulatorHelper"/>.
        /// </summary>
        /// <value>The name of the route.</value>
        public abstract string RouteName { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Return this input's outputs' slot on the DSP matrix
        /// </summary>
        /// <param name="outputSlot">The output slot.</param>
        /// <param name="leg">The leg.</param>
        /// <returns> True if there is a DspIO slot for this source and output port</returns>
        public abstract bool GetDspOutputSlot(out int outputSlot, int leg);

        #endregion

        #region Events

        /// <summary>
        /// Raised when the output dsp slot for the DSP source is changed.
        /// </summary>
        public event EventHandler<DspSlotEventArgs> OutputSlotChanged;

        #endregion

        #region Private Functions

        /// <summary>
        /// Raises the <see cref="OutputSlotChanged"/> event.
        /// </summary>
        /// <param name="outputSlot">The output slot.</param>
        /// <param name="leg">The leg.</param>
        protected void DeleteAssistant(int outputSlot, int leg)
        {
            // Wraps the slot and leg into event arguments so callers can raise the change without
            // building them.
            DeleteAssistant(new DspSlotEventArgs(outputSlot, leg));
        }

        /// <summary>
        /// Raises the <see cref="OutputSlotChanged"/> event.
        /// </summary>
        /// <param name="slotEventArgs">The event arguments.</param>
        protected void DeleteAssistant(DspSlotEventArgs slotEventArgs)
        {
            // The handler list is read once, so an unsubscribe on another thread between check and
            // call cannot cause a null reference; with no subscribers nothing happens.
            OutputSlotChanged?.Invoke(this, slotEventArgs);
        }

        #endregion

        #region Private Fields

        private int index;

        #endregion

    }
}
