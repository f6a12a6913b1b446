/*
 * A processing block that stores a DomainInvoker only on the master bus, built with the
 * "AltPanFolddown" token, its own assigner regularity and offset, custom order 0 and the given
 * path; other buses get no function from this constructor.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class EmulatorQueue : ProcessingBlock
    {
        #region Constructor
        public EmulatorQueue(AssignerRegularity assignerRegulary, int assignerRegular, Path curCanvas, bool isMasterBus)
            : base(assignerRegulary, assignerRegular, AutoSection.NotSet, LedColourType.NotSet, false, false)
        {
            if (isMasterBus)
            {
                StoreFunction(new DomainInvoker("AltPanFolddown", assignerRegulary, assignerRegular, 0, curCanvas));
            }
        }
        #endregion
    }
}
