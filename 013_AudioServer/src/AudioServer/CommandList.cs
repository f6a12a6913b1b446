using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Read-only display of an image component's position; panel input is ignored.
    /// </summary>
    internal class CommandList : AssignerFunction
    {
        /// <summary>
        /// The jog wheel offset.
        /// </summary>
        private static readonly DoubleListValueEventArgs DefaultPosition = new DoubleListValueEventArgs();

        /// <summary>
        /// Iinitialises a new instance of the <see cref="CommandList" /> class.
        /// </summary>
        /// <param name="assignerName">
        /// The assigner name.
        /// </param>
        /// <param name="visibility">
        /// The assigner visibility.
        /// </param>
        /// <param name="socket">
        /// The socket.
        /// </param>
        /// <param name="chSelect">
        /// Value for parameter "ChSelect".
        /// </param>
        public CommandList(string assignerName, AssignerRegularity visibility, int socket, int chSelect)
            : base(
                assignerName,
                visibility,
                socket,
                chSelect,
                DisplayAs.DisplayAsDoubleList,
                DefaultPosition,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                default(LedColourType),
                true)
        {
        }

        /// <summary>
        /// Packs the given value and writes it to the hardware controlled by this assigner.
        /// </summary>
        /// <param name="e">
        /// The value to send as input.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Update the JogWheel Control position
        /// </summary>
        /// <param name="details">
        /// Format details to retrieve x, y, z position from.
        /// </param>
        public void HideRegistry(FormatComponent details)
        {
            // Only image components carry a meaningful position; anything else, including null,
            // resets the display to the default empty list.
            if (details != null && details.ComponentType == FormatComponentType.Xyz)
            {
                SendToDisplays(
                    new DoubleListValueEventArgs(
                        new System.Collections.Generic.List<double>
                            {
                                details.XPos, details.YPos,
                                details.ZPos
                            }));
            }
            else
            {
                // The shared static default is sent rather than a new instance, so it must not be
                // changed by receivers.
                SendToDisplays(DefaultPosition);
            }
        }
    }
}
