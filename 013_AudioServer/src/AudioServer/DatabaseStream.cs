/*
 * Passes each input event that carries an FFT overlay regularity, regular and type to the
 * DriveToken given at construction, through FormatView; events of any other argument type are
 * ignored.
 */
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    internal class DatabaseStream : DisableableAssignerFunction
    {
        private readonly DriveToken rootReason;
        
        public DatabaseStream(string id, AssignerRegularity assignerRegularity, int regular, int colorPanel, DriveToken state)
            : base(id, assignerRegularity, regular, colorPanel, DisplayAs.ActivePath, null, InputValidity.Always, OutputValidity.Always, DisplayUnits.None, LedColourType.Red)
        {
            rootReason = state;
        }

        protected override void Input(ValueEventArgs e)
        {
            // The as cast yields null for other argument types, so nothing is forwarded for them.
            var tmpSrc = e as FftOverlayControllerRegRegTypeValueEventArgs;
            if (tmpSrc != null)
            {
                rootReason.FormatView(tmpSrc.Regularity, tmpSrc.Regular, tmpSrc.Type);
            }
        }
    }
}
