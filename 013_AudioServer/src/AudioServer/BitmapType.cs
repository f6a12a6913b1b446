using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// The effects rack's multi-tap delay block (MultiTapDelay, Multi4TapDelay, Multi2TapDelay), which no file holds:
    /// written from the rack type manager's calls (TextFileEditor), on the DSP block base. It takes a delay of its
    /// number of taps from the engine's pool and gives it back.
    /// </summary>
    internal class BitmapType : BitmapSettings
    {
        /// <summary>
        /// The block's trace source (the multi-tap delay functions trace through it).
        /// </summary>
        internal static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("MultiTapDelayBlock");

        private readonly int numTaps;

        private readonly string name;

        public BitmapType(AssignerRegularity regularity, int regular, AutoSection autoSection, int numTaps, string name, LedColourType ledColour)
            : base(regularity, regular, autoSection, ledColour, false, false)
        {
            this.numTaps = numTaps;
            this.name = name;
        }

        /// <summary>
        /// Takes a delay of the block's number of taps from the engine.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                switch (numTaps)
                {
                    case 6:
                        messageList = DspEngine.AddCommand.Multi6TapDelays.Allocate();
                        break;
                    case 4:
                        messageList = DspEngine.AddCommand.Multi4TapDelays.Allocate();
                        break;
                    case 2:
                        messageList = DspEngine.AddCommand.Multi2TapDelays.Allocate();
                        break;
                }
                sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "{0} \"{1} {2}\" allocated DSP: {3}", new object[] { name, Regularity, Regular, messageList != null });
            }
        }

        /// <summary>
        /// Gives the delay back to the engine.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (messageList is Multi6TapDelayProcess)
                {
                    DspEngine.AddCommand.Multi6TapDelays.Free((Multi6TapDelayProcess)messageList);
                }
                else if (messageList is Multi4TapDelayProcess)
                {
                    DspEngine.AddCommand.Multi4TapDelays.Free((Multi4TapDelayProcess)messageList);
                }
                else if (messageList is Multi2TapDelayProcess)
                {
                    DspEngine.AddCommand.Multi2TapDelays.Free((Multi2TapDelayProcess)messageList);
                }
                messageList = null;
            }
        }
    }
}
