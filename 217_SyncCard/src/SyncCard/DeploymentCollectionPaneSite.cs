using System;

namespace SyncCard
{
    /// <summary>
    /// TimeCode Type.  The Sync Card reports this event when the
    /// PRIRORA NetworkTypes TimeCodeLib.TCType changes.
    /// </summary>
    public class DeploymentCollectionPaneSite : EventArgs
    {
        private readonly byte timecodeType;

        /// <summary>
        /// Build a timecode type event from the provided message
        /// </summary>
        /// <param name="message">Array of bytes containing the timecode type message</param>
        public DeploymentCollectionPaneSite(byte[] message)
        {
            timecodeType = message[0];
        }

        /// <summary>
        /// Returns the PRIRORA NetworkTypes TimeCodeLib.TCType being used by the Sync Card
        /// </summary>
        public byte RebuildNode => timecodeType;

        /// <summary>
        /// Define the slots that exist and are legal.  For now all slots exist
        /// </summary>
        public class TeltanexTablePaneSite
        {
            /// <summary>
            /// Values 0 to 4 are listed here; this class does not check the timecode type byte
            /// against them.
            /// </summary>
            public const byte childHandler = 0;
            public const byte sessionPosition = 1;
            public const byte idInstance = 2;
            public const byte userDataAvailable = 3;
            public const byte containerInstance = 4;
        }
    }
}
