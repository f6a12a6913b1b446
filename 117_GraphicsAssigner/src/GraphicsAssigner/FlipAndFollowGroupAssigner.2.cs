/*
 * Bundles every input that decides a tile's assignments so that one consistent snapshot can pass
 * between threads. UpdateState fills currentState under stateLock. The worker thread then calls
 * CopyFrom under the same lock to copy it into its own local value before it reassigns controls.
 */
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public partial class FlipAndFollowGroupAssigner
    {
        /// <summary>
        /// A bundle of state variables for the FlipAndFollowGroupAssigner.
        /// </summary>
        private struct State
        {
            public bool Active;
            public bool FlipToFader;
            public bool MatrixVisible;
            public DriveFactory Matrix;
            public int MatrixInput;
            public int MatrixStartLayer;
            public bool FxPopupVisible;
            public RegularityRegularValueEventArgs SelectedFxSlot;
            public RegularityRegularValueEventArgs SelectedPath;
            public CommandSettings Bank;
            public int LayerIndex;
            public bool IsQueried;
            public ShowMode ShowMode;

            /// <summary>
            /// Copies field by field. Reference fields such as Matrix, Bank and the event args end
            /// up shared with the source object rather than cloned.
            /// </summary>
            public void CopyFrom(State other)
            {
                Active = other.Active;
                FlipToFader = other.FlipToFader;
                MatrixVisible = other.MatrixVisible;
                Matrix = other.Matrix;
                MatrixInput = other.MatrixInput;
                MatrixStartLayer = other.MatrixStartLayer;
                FxPopupVisible = other.FxPopupVisible;
                SelectedFxSlot = other.SelectedFxSlot;
                SelectedPath = other.SelectedPath;
                Bank = other.Bank;
                LayerIndex = other.LayerIndex;
                IsQueried = other.IsQueried;
                ShowMode = other.ShowMode;
            }
        }
    }
}
