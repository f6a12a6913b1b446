/*
 * Settings object whose message list holds a PaneManager: DisposeMenu installs a fresh one, and
 * SaveFunction marks the current one unused and then releases it. Both run under a lock on
 * cancelList, so the two steps cannot interleave.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class PluginSettings : BitmapSettings
    {
        public const int lastPropStore = 2;
        public const int fontMap = 1;

        public PluginSettings(AssignerRegularity regularity, int channel,
            AutoSection autoSection) :
            base(regularity, channel, autoSection, LedColourType.Red)
        {
        }

        private PaneManager Block
        {
            // Returns null when messageList is empty or holds another type, which the
            // null-conditional call in SaveFunction tolerates.
            get => messageList as PaneManager;
            set => messageList = value;
        }

        //Properties
        public override int NumInputs { get { return 2; } }
        public override int NumOutputs { get { return 1; } }
        
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                Block = PaneManager.CleanTeltanex(this);
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                Block?.EditVector();

                Block = null;
            }
        }
    }
}
