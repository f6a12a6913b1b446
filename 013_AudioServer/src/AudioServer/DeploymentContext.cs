using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The effects rack's ambisonics transcoder block, which no file holds: written from the rack type manager's call
    /// (TextFileEditor), on the DSP block base. It takes a transcoder from the engine's pool and gives it back.
    /// </summary>
    internal class DeploymentContext : BitmapSettings
    {
        public DeploymentContext(AssignerRegularity regularity, int regular, AutoSection autoSection)
            : base(regularity, regular, autoSection, default(LedColourType), false, false)
        {
        }

        public override int NumInputs
        {
            get { return NumLegs; }
        }

        public override int NumOutputs
        {
            get { return NumLegs; }
        }

        /// <summary>
        /// Twelve legs, as the rack's table gives the transcoder and the engine's transcoder has.
        /// </summary>
        private const int NumLegs = 12;

        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                messageList = DspEngine.AddCommand.AmbisonicsTranscoders.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (messageList != null)
                {
                    DspEngine.AddCommand.AmbisonicsTranscoders.Free((AmbisonicsTranscoderProcess)messageList);
                    messageList = null;
                }
            }
        }
    }
}
