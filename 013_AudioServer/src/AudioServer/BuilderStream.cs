/*
 * Alt-category route named "Alt Stereo Return" whose input-route lookup is handed entirely to the
 * BitmapQueue given to the constructor.
 */
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{

    using PRIRORA.DspIO;

    internal class BuilderStream : NetworkSettings
    {
        private readonly BitmapQueue managerCache;

        public BuilderStream(BitmapQueue lockCache) : base(MonitorSectionFormatCategory.Alt)
        {
            managerCache = lockCache;
        }

        public override bool MakeInputRoute(
            int inputSlot,
            int leg = 0)
        {
            // ResolveDirectory takes the leg first and the slot second, the reverse of this
            // method's parameter order.
            return this.managerCache.ResolveDirectory(leg, inputSlot);
        }

        public override string RouteName => "Alt Stereo Return";
    }
}
