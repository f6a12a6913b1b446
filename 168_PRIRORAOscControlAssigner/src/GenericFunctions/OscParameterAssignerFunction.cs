using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.OscControl.Assigner.GenericFunctions
{
    /// <summary>
    /// Represents an assigner function that contains the parameters for an <see cref="OscDevice"/>.
    /// </summary>
    public class OscParameterAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Constructor. Initialises a new <see cref="OscParameterAssignerFunction"/> with the specified ID.
        /// </summary>
        /// <param name="functionId">the ID for the function.</param>
        public OscParameterAssignerFunction(FunctionId functionId)
            : base(
                functionId,
                DisplayAs.DisplayAsOscParameters,
                null,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true)
        {
        }

        /// <summary>
        /// Event for when input has been received for this function.
        /// </summary>
        public event EventHandler<OscParameterValueEventArgs> InputReceived;

        /// <summary>
        /// Handles new input to the function.
        /// </summary>
        /// <param name="e">the new input.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only OscParameterValueEventArgs are accepted. Subscribers are notified before the
            // values are sent to displays; any other args type is rejected by assertion and
            // dropped.
            if (e is OscParameterValueEventArgs parameters)
            {
                InputReceived?.Invoke(this, parameters);
                SendToDisplays(parameters);
            }
            else
            {
                PriroraAssert.Fail("OscParameterAssignerFunction: Invalid args " + e + ".");
            }
        }
    }
}
