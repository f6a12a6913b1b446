using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The effects rack's BLITS generator block, which no file holds: written from the rack type manager's call
    /// (TextFileEditor), on the DSP block base. It takes a six-leg generator from the engine's pool and gives it back.
    /// </summary>
    internal class MenuItemStream : BitmapSettings
    {
        public MenuItemStream(AssignerRegularity regularity, int regular, AutoSection autoSection)
            : base(regularity, regular, autoSection, default(LedColourType), false, false)
        {
        }

        public override int NumInputs
        {
            get { return BlitsGeneratorProcess.FormatSize; }
        }

        public override int NumOutputs
        {
            get { return BlitsGeneratorProcess.FormatSize; }
        }

        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                messageList = DspEngine.AddCommand.BlitsGenerators.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (messageList != null)
                {
                    DspEngine.AddCommand.BlitsGenerators.Free((BlitsGeneratorProcess)messageList);
                    messageList = null;
                }
            }
        }
    }
}
