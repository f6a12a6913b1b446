using System;
using System.Linq;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Provides a display for a system controlled value, with events as the mechanism for communication
    /// </summary>
    public class EventAssignerControl : AssignerControl
    {
        #region Construction
        /// <summary>
        /// Base class which will send events about its enabled state.  Needs a control ID from somewhere.
        /// </summary>
        /// <param name="controlId">The control ID from the Assigner's TheDatabase, which is determined from configuration</param>
        public EventAssignerControl(ControlId controlId)
            : base(controlId)
        {
        }

		/// <summary>
		/// Sets the controlID as specified (an ID will be assigned). Registers itself with the assigner for display as unconnected.
		/// </summary>
		/// <param name="name">The name for this control</param>
		/// <param name="regularity">The type of control (configuration generates some common types)</param>
		/// <param name="regular">The regular number for this control</param>
        /// <param name="index">Some control types have an index to allow groups for a device ie. separate inputs</param>
        public EventAssignerControl(string name, AssignerRegularity regularity, int regular, int index)
			: this(new ControlId(name, regularity, regular, index))
        {
        }
        #endregion

        #region Displaying
        /// <summary>
        /// This event is the communications mechanism from the emulator to a user of this class.
        /// </summary>
        public event EventHandler<ValueEventArgs> DisplayChanged;

        /// <summary>
        /// Sends Display Events to the subscribers of DisplayChanged
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            // The handler list is copied before the null check, so a subscriber leaving on another
            // thread cannot cause a null reference here; with no subscribers the value is dropped.
            DisplayChanged?.Invoke(this, e);
        }

        /// <summary>
        /// This event is the communications mechanism from the emulator to a user of this class.
        /// </summary>
        public event EventHandler<PrepareEventArgs> PrepareChanged;

        /// <summary>
        /// Sends Enable Events to the subscribers of PrepareChanged
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            // With no subscribers the prepare state is dropped, not stored.
            PrepareChanged?.Invoke(this, e);
        }

        /// <summary>
        /// This event is the communications mechanism from the emulator to a user of this class.
        /// </summary>
        public event EventHandler ProcessDisconnectChanged;

        /// <summary>
        /// Turns the base class's disconnection callback into an event that carries no data.
        /// </summary>
        protected override void ProcessDisconnection()
        {
            ProcessDisconnectChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
