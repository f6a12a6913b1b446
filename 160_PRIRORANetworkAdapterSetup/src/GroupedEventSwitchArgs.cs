namespace PRIRORA.NetworkAdapterSetup
{
    #region #using Directives

    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    #endregion // #using Directives

    /// <summary>
    /// Grouped event switch messages.
    /// </summary>
    public class GroupedEventSwitchArgs : EventArgs
    {
        /// <summary>
        /// Initializes an instance of the GroupedEventSwitchArgs class.
        /// </summary>
        /// <param name="function">The function.</param>
        /// <param name="args">The args.</param>
        public GroupedEventSwitchArgs(EventSwitchAssignerFunction function, SwitchValueEventArgs args)
        {
            // Both values are stored as given; null is not checked.
            SwitchFunction = function;
            SwitchValueArgs = args;
        }

        /// <summary>
        /// Gets the switch function that triggered the event. 
        /// </summary>
        /// <value>
        /// The function.
        /// </value>
        public EventSwitchAssignerFunction SwitchFunction
        {
            get; private set;
        }

        /// <summary>
        /// Gets the args that triggered the event.
        /// </summary>
        /// <value>
        /// The args.
        /// </value>
        public SwitchValueEventArgs SwitchValueArgs
        {
            get; private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event should be cancelled. 
        /// </summary>
        /// <value>
        /// The cancel.
        /// </value>
        public bool Cancel
        {
            // Starts false; a handler of GroupedEventSwitch sets it to true to stop the group from
            // changing which switch is lit.
            get; set;
        }
    }
}
