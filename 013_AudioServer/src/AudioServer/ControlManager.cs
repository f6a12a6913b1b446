/*
 * Clear button for solo in place. It is a trigger switch that, when pressed, asks its ComponentSet
 * to act on each soloed child. Its released LED follows the set's soloed flag.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ControlManager : TriggerSwitchAssignerFunction
    {
        private readonly ComponentSet windowInstance;

        public ControlManager(string nameToken,
                                AssignerRegularity reasonCount,
                                int syncObjectLength,
                                int activeKeywords,
                                ComponentSet activeNames)
            : base(nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    LedStatus.FastFlash,
                    LedStatus.Dim,
                    null)
        {
            this.SetBaseColour(LedColourType.Black, false);
            this.AddLegends(new[] { "Clr", "SIPClear", "SIP Clear" });
            this.windowInstance = activeNames;
        }

        private void DeployAssistant()
        { }
        protected override void TriggerInput()
        {
            this.windowInstance.SelectDevice();
        }

        public void PublishDisk()
        {
            // ComponentSet calls this after its flag changes. The LED fast flashes while the
            // feature is enabled and any child is soloed, and stays dim otherwise.
            this.SetReleasedLedStatus(this.windowInstance.SortActivity ? LedStatus.FastFlash : LedStatus.Dim);
        }
    }
}
