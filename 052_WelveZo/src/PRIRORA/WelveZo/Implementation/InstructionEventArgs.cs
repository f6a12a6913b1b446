using System;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Provides a method for defining <see cref="EventArgs"/> objects that contain any extra instructions received via
    /// the Control and Monitoring protocol that relates to this vendor.
    /// </summary>
    public class InstructionEventArgs : EventArgs
    {
        /// <summary>
        /// This holds the instruction, the channel type it travels on and its direction; none of
        /// these change after construction.
        /// </summary>
        private readonly Instruction instruction;
        private readonly ChannelType channelType;
        private readonly ChannelDirection direction;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstructionEventArgs"/> class.
        /// </summary>
        /// <param name="instruction">Instruction.</param>
        /// <param name="channelType">Type of channel on which the instruction have been or will be transmitted.</param>
        /// <param name="direction">Kind of instruction direction.</param>
        public InstructionEventArgs(Instruction instruction, ChannelType channelType, ChannelDirection direction = ChannelDirection.RX)
        {
            // The instruction is not checked for null here, unlike inside Instruction itself.
            this.instruction = instruction;
            this.channelType = channelType;
            // The direction defaults to Rx, so callers raising an event for a sent instruction
            // must pass Tx explicitly.
            this.direction = direction;
        }

        /// <summary>
        /// Gets the instruction.
        /// </summary>
        public Instruction Instruction { get { return instruction; } }

        /// <summary>
        /// Gets the type of channel on which the instruction have been or will be transmitted.
        /// </summary>
        public ChannelType ChannelType { get { return channelType; } }

        /// <summary>
        /// Gets the kind of instruction direction.
        /// </summary>
        public ChannelDirection Direction { get { return direction; } }
    }
}
