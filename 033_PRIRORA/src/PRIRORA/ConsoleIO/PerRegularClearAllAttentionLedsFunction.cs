using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.IODevice.GenericControl;

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Function class that triggers a clear all attention leds directive.
    /// </summary>
    public sealed class PerRegularClearAllAttentionLedsFunction : DisableableAssignerFunction
    {
        #region Member data

        private readonly AttentionParameterController attentionParameterController;

        #endregion // Member data


        /// <summary>
        /// A button that, on press, clears attention LEDs through the global function; input and
        /// output validity follow the attention controller.
        /// </summary>
        public PerRegularClearAllAttentionLedsFunction(
            FunctionId functionId,
            AttentionParameterController attentionParameterController)
            : base(functionId,
                   DisplayAs.DisplayAsSwitch,
                   GlobalClearAllAttentionLedsFunction.DefaultValue,
                   InputValidity.InputValid,
                   OutputValidity.OutputValid,
                   DisplayUnits.DisplayUnitsUnknown,
                   LedColourType.NotSet)
        {
            this.attentionParameterController = attentionParameterController;
            // Starts invalid; the controller's enable events below update input and output
            // validity but do not call SetValidity.
            SetValidity(false);
            // The handlers are only subscribed here, so validity follows the controller only from
            // its first change event onwards; the current enabled state is not read now.
            attentionParameterController.InputEnabledChanged += this.OnInputEnabledChanged;
            attentionParameterController.OutputEnabledChanged += this.OnOutputEnabledChanged;
            AddLegends(GlobalClearAllAttentionLedsFunction.Legends);
        }

        #region Private methods

        private void OnInputEnabledChanged(object sender, EventArgs xValue)
        {
            AttentionParameterController pc = this.attentionParameterController;
            // The field is readonly and set in the constructor, so this is null only if a null
            // controller was passed in, and then the constructor would already have thrown on
            // subscribing.
            if (pc != null) {
                SetInputValidity(pc.InputEnabled ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            }
        }

        private void OnOutputEnabledChanged(object sender, EventArgs xValue)
        {
            AttentionParameterController pc = this.attentionParameterController;
            if (pc != null) {
                SetOutputValidity(pc.OutputEnabled ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);
            }
        }

        #endregion Private methods

        #region PRIRORA.AssignerLib.AssignerFunction implementation

        /// <summary>
        /// Must be overridden by derived classes in order to accept input.
        /// This functions receives a value from the assignment system, and
        /// provides functionality based on the value is then passed.
        /// </summary>
        /// <param name="xValue">
        /// The <see cref="PRIRORA.NetworkTypes.ValueEventArgs"/> value that should be accepted as input.
        /// Any values other than <see cref="PRIRORA.NetworkTypes.SwitchValueEventArgs"/> will be ignored.
        /// </param>
        protected override void Input(ValueEventArgs xValue)
        {
            SwitchValueEventArgs svea = xValue as SwitchValueEventArgs;

            // Non-switch values, such as continuous values, are ignored.
            if (svea == null) {
                return;
            }

            SwitchEventType switchValue = svea.SwitchValue;

            // Both MtrRev and MtrFwd trigger the clear, so either switch direction acts as a
            // press; other switch events do nothing.
            if (switchValue == SwitchEventType.Press || switchValue == SwitchEventType.On) {
                GlobalClearAllAttentionLedsFunction.Instance.ClearAllAttentionLeds();
            }
        }

        #endregion PRIRORA.AssignerLib.AssignerFunction implementation
    }
}
