using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    /// <summary>
    /// Represents redundancy settings for an <see cref="IHasRedundancy"/> object
    /// </summary>
    public sealed class RedundancyAssignerFunction : OutputOnlyAssignerFunction
    {
        /// <summary>
        /// Component whose redundancy settings this function shows
        /// </summary>
        private readonly IHasRedundancy redundant_component;

        /// <summary>
        /// Initializes a new instance of the <see cref="RedundancyAssignerFunction"/> class
        /// </summary>
        /// <param name="functionId">
        /// ID of this function
        /// </param>
        /// <param name="redundantComponent">
        /// component which signals when any redundancy settings change
        /// </param>
        public RedundancyAssignerFunction(FunctionId functionId, IHasRedundancy redundantComponent)
            : base(functionId,
                DisplayAs.DisplayAsString,
                null)
        {
            // Assigned before subscribing and the first send, because the handler and
            // send_updated_value read this field.
            redundant_component = redundantComponent;
            redundant_component.RedundancyChanged += handle_redundancy_changed;
            // Push the current value at construction; otherwise displays stay on the null default
            // until the first RedundancyChanged.
            send_updated_value(redundant_component.Redundancy);
        }

        /// <summary>
        /// Handler for RedundancyChanged events from <see cref="IHasRedundancy"/> <see cref="redundant_component"/>
        /// </summary>
        private void handle_redundancy_changed(object sender, RedundancyEventArgs e)
        {
            // The event args are ignored; the value is always re-read from the component.
            detect_changed_redundancy();
        }

        /// <summary>
        /// Work out what the appropriate redundancy has become and update the function to show it.
        /// </summary>
        private void detect_changed_redundancy()
        {
            send_updated_value(redundant_component.Redundancy);
        }

        /// <summary>
        /// Internal method for sending a validity and value pair to the assigner based on the current value of
        /// <see cref="redundant_component"/>
        /// </summary>
        /// <param name="redundancy">
        /// redundancy object to show
        /// </param>
        private void send_updated_value(Redundancy redundancy)
        {
            SendToDisplays(new RedundancyValueEventArgs(redundancy));
        }
    }
}
