/*
 * Output-only function that shows a primary port driver's detected device type as an integer
 * option value. It subscribes to the driver's detection-change event and also sends the current
 * value once from the constructor, so displays have a value before the first change.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class ServerHelper : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver _pmaBlacklightPortDriver;

        public ServerHelper(FunctionId functionId, PrimaryBlacklightPortDriver pmaBlacklightPortDriver)
            : base(functionId, DisplayAs.Options, null)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(pmaBlacklightPortDriver != null, "blacklightPortDriver != null");

            _pmaBlacklightPortDriver = pmaBlacklightPortDriver;
            _pmaBlacklightPortDriver.DetectedDeviceTypeChanged += UpdateState;

            UpdateState();
        }

        private void UpdateState(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            // The enum is cast to int because the value travels as an IntValueEventArgs.
            SendToDisplays(new IntValueEventArgs((int)_pmaBlacklightPortDriver.DetectedDeviceType));
        }
    }
}
