/*
 * Output-only function that shows a primary port driver's configured device type as an integer
 * option value. While no type is configured, it marks its output invalid instead. It listens to
 * the driver's configured-type event and also runs UpdateState once from the constructor.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class ViewList : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver _pmaBlacklightPortDriver;

        public ViewList(FunctionId functionId, PrimaryBlacklightPortDriver pmaBlacklightPortDriver)
            : base(functionId, DisplayAs.Options, null)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(pmaBlacklightPortDriver != null, "blacklightPortDriver != null");

            _pmaBlacklightPortDriver = pmaBlacklightPortDriver;
            _pmaBlacklightPortDriver.ConfiguredDeviceTypeChanged += UpdateState;

            UpdateState();
        }

        private void UpdateState(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            var configuredDeviceType = _pmaBlacklightPortDriver.ConfiguredDeviceType;
            // ConfiguredDeviceType can be null, and then no number is sent; displays are only told
            // the output is invalid.
            if (configuredDeviceType != null)
            {
                SetOutputValidity(OutputValidity.Valid, true);
                SendToDisplays(new IntValueEventArgs((int)configuredDeviceType.Value));
            }
            else
            {
                SetOutputValidity(OutputValidity.Invalid, true);
            }
        }
    }
}
