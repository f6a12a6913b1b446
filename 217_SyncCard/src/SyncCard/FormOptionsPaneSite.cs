using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
    /// <summary>
    /// Timecode mode message send from the FPGA to the X86.
    /// </summary>
    public class FormOptionsPaneSite : EventArgs
    {
        private readonly Timecode timecode;

        /// <summary>
        /// Store the message for later fetching by the library user
        /// </summary>
        /// <param name="message">Array of bytes containing the timecode mode message</param>
        /// <param name="frameRate">the frame rate for this timecode mode adapts</param>
        public FormOptionsPaneSite(byte[] message, CFrameRate frameRate)
        {
            timecode = DirectoryScopePaneSite.LoadMenuItem(frameRate, message);
        }

        /// <summary>
        /// Return the timecode mode message
        /// </summary>
        public Timecode RebuildNode => timecode;
    }
}
