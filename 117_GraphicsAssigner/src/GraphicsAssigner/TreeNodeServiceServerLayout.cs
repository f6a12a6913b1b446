namespace GraphicsAssigner
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A concrete instantiation of the AssignerFunction class that allows
    /// one to send and receive a particular information type. <para />
    /// One function is shared by all variables of the same name, so that
    /// multiple controls can get notified of a value change, and so that
    /// the last value this function has received can be read back.
    /// </summary>
    /// <typeparam name="TValueType">
    /// The type of information this class is to handle.
    /// </typeparam>
    internal class TreeNodeServiceServerLayout<TValueType> : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the TreeNodeServiceServerLayout class.
        /// </summary>
        /// <param name="name">This function's name.</param>
        /// <param name="id">This function's ID in its assigner.</param>
        /// <param name="parent">The regularity of the parent.</param>
        /// <param name="parentid">The ID of the parent.</param>
        public TreeNodeServiceServerLayout(string name, int id, AssignerRegularity parent, int parentid)
            : base(
            name,
            parent,
            id,
            parentid,
            DisplayAs.DisplayAsInt,
            null,
            InputValidity.InputValid,
            OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown,
            LedColourType.Red,
            true)
        {
        }

        /// <summary>
        /// Raised when an updated value has been sent to the input.
        /// </summary>
        public event Action<TValueType> firstGenerator;

        //---------------------------END INTERFACE---------------------------//

        /// <summary>
        /// Forwards a value that was sent to the input to all listeners
        /// of the value event.
        /// </summary>
        /// <param name="e">The event arguments that were sent.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Values that are not GenericValueEventArgs are dropped silently, and nothing is
            // raised when no listener is attached.
            GenericValueEventArgs ev = e as GenericValueEventArgs;
            if (ev != null && firstGenerator != null)
            {
                // The cast throws InvalidCastException when the shared function receives a value
                // of another type. So every variable that shares this name must use the same
                // TValueType.
                firstGenerator((TValueType)ev.Value);
            }
        }
    }
}
