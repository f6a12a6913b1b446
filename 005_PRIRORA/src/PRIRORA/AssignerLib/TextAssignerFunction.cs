using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple text assigner function
    /// </summary>
    /// <remarks>
    /// Text is always valid
    /// </remarks>
    public class TextAssignerFunction : AssignerFunction
    {
        // ReSharper disable once InconsistentNaming
        private readonly Action<string> valuesSet;

        /// <summary>
        /// Without an action, text input is accepted but ignored.
        /// </summary>
        public TextAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, ValueEventArgs initialValue)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsString, initialValue, InputValidity.InputValid, OutputValidity.OutputValid, addFunction: true)
        {
        }

        /// <summary>
        /// The action gets every text received, including null text values.
        /// </summary>
        public TextAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, ValueEventArgs initialValue, Action<string> newTextAction)
            : this(name, regularity, regular, index, initialValue)
        {
            valuesSet = newTextAction;
        }

        /// <summary>
        /// Sends to displays only; the action is not called.
        /// </summary>
        public void SendValue(string textValue)
        {
            SendToDisplays(new TextValueEventArgs(textValue));
        }

        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // Arguments of another type, or null, are ignored.
            var txtE = e as TextValueEventArgs;
            // if we are wanted and it's the right type
            if (txtE is not null)
            {
                // if we have a trigger, call it, don't bother with break outs for performance sake
                valuesSet?.Invoke(txtE.TxtValue);
            }
        }
    }
}
