using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Class to manage the layer selector buttons and layer crosspoints.
    /// </summary>
    public class MatrixCrosspointSelectionBlock
    {
        /// <summary>
        /// The owning GUI.
        /// </summary>
        private readonly MatrixCrosspointBankGroupAssigner owner;

        /// <summary>
        /// Indicates whether the current input index is in range.
        /// </summary>
        private bool inputValid;

        /// <summary>
        /// Indicates whether the current output index is in range.
        /// </summary>
        private bool outputValid;

        /// <summary>
        /// The current output.
        /// </summary>
        private int currentOutput;

        /// <summary>
        /// The current input.
        /// </summary>
        private int currentInput;

        /// <summary>
        /// The crosspoint selector functions by output and input.
        /// </summary>
        private readonly CrosspointSelector[,] crosspointFunctions = new CrosspointSelector[12, 8];

        /// <summary>
        /// The input row selector functions.
        /// </summary>
        private readonly RowSelector[] rowFunctions = new RowSelector[8];

        /// <summary>
        /// Indices are 0-based here while each selector gets 1-based numbers. The first dimension
        /// has 12 entries, one per bin, and the second has 8, one per row; the loop names input and
        /// output are swapped relative to this.
        /// </summary>
        public MatrixCrosspointSelectionBlock(MatrixCrosspointBankGroupAssigner owner)
        {
            this.owner = owner;

            for (int input = 0; input < this.crosspointFunctions.GetLength(0); input++)
            {
                for (int output = 0; output < this.crosspointFunctions.GetLength(1); output++)
                {
                    this.crosspointFunctions[input, output] = new CrosspointSelector(input + 1, output + 1, this);
                }
            }

            for (int i = 0; i < this.rowFunctions.Length; i++)
            {
                this.rowFunctions[i] = new RowSelector(i + 1);
            }
        }

        /// <summary>
        /// LED value for the selected position.
        /// </summary>
        private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;

        /// <summary>
        /// LED value for unselected positions.
        /// </summary>
        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

        /// <summary>
        /// Carry out appropriate actions to use the click
        /// </summary>
        /// <param name="outputIndex">The output position of the clicked button</param>
        /// <param name="inputIndex">The input position of the clicked button</param>
        public void UncheckMethod(int outputIndex, int inputIndex)
        {
            // Pressing the crosspoint that is already lit sends nothing back to the matrix.
            if (this.currentOutput != outputIndex || this.currentInput != inputIndex)
            {
                this.owner.ProcessPressFromCrosspointSelector(outputIndex, inputIndex);
            }
        }

        /// <summary>
        /// Updates the LEDs on the panels to show the current selection
        /// </summary>
        /// <param name="outputIndex">The output position being selected.</param>
        /// <param name="inputIndex">The input position being selected.</param>
        public void SetSelectedCrosspointOnGui(int outputIndex, int inputIndex)
        {
            // Both positions are 1-based and out-of-range values are allowed; they are remembered
            // but leave their LEDs dark.
            bool liveChanged = !(this.currentInput == inputIndex);
            bool cliChanged = !(this.currentOutput == outputIndex);

            if (cliChanged || liveChanged)
            {
                // Turn off the LEDs of the previous selection.
                if (liveChanged && this.inputValid)
                {
                    // The old row LED goes off only when the row changes, so the row LED does not
                    // flicker when only the output moves.
                    this.rowFunctions[this.currentInput - 1].SendToDisplays(MatrixCrosspointSelectionBlock.ledOff);
                }

                // The old crosspoint LED is turned off before the stored indices are replaced,
                // because it is found through the old values.
                if (this.inputValid && this.outputValid)
                {
                    this.crosspointFunctions[this.currentOutput - 1, this.currentInput - 1].SendToDisplays(MatrixCrosspointSelectionBlock.ledOff);
                }

                // The range limits match the 12 by 8 crosspoint grid and the 8 row selectors.
                this.outputValid = outputIndex >= 1 && outputIndex <= 12;
                this.inputValid = inputIndex >= 1 && inputIndex <= 8;
                this.currentOutput = outputIndex;
                this.currentInput = inputIndex;

                // Turn on the LEDs of the new selection if in range.
                if (liveChanged && this.inputValid)
                {
                    this.rowFunctions[this.currentInput - 1].SendToDisplays(MatrixCrosspointSelectionBlock.ledOn);
                }

                if (this.inputValid && this.outputValid)
                {
                    this.crosspointFunctions[this.currentOutput - 1, this.currentInput - 1].SendToDisplays(MatrixCrosspointSelectionBlock.ledOn);
                }
            }
        }

        /// <summary>
        /// Function for selecting a matrix input.
        /// </summary>
        private class CrosspointSelector : AssignerFunction
        {
            /// <summary>
            /// Reference to the containing tree.
            /// </summary>
            private readonly MatrixCrosspointSelectionBlock owner;

            public CrosspointSelector(int output, int input, MatrixCrosspointSelectionBlock owner)
                : base("MatrixCrosspointSelector", AssignerRegularity.PerConsole, output, input, DisplayAs.DisplayAsSwitch, MatrixCrosspointSelectionBlock.ledOff)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Called when the function receives an input event
            /// </summary>
            /// <param name="e">The value event arguments</param>
            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs val = e as SwitchValueEventArgs;

                if (val == null || val.SwitchValue != SwitchEventType.Press)
                {
                    return;
                }

                // Regular is the bin (output) and Index is the row (input), as passed to the base
                // constructor.
                this.owner.UncheckMethod(this.Regular, this.Index);
            }
        }

        /// <summary>
        /// Function for selecting a matrix destination.
        /// </summary>
        private class RowSelector : AssignerFunction
        {
            public RowSelector(int input)
                : base("MatrixInputRowSelector", AssignerRegularity.PerBay, 0, input, DisplayAs.DisplayAsSwitch, MatrixCrosspointSelectionBlock.ledOff)
            {
            }

            /// <summary>
            /// The row selectors only show LEDs, so their input is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
