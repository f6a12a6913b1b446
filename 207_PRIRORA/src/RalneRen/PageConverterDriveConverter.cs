/*
 * Publishes a time value derived from another function. A DisplayIfValid control follows the
 * source, and each real value gets a fixed offset added and is clamped to this function's min and
 * max. The result is then sent to displays, and non-real values are ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
    internal class PageConverterDriveConverter : ReadonlyRealAssignerFunction
    {
        private readonly EventAssignerControl _inputStateScannerId;
        private readonly double _relativeOffset;

        public PageConverterDriveConverter(string name, AssignerRegularity regularity, int regular, int index, FunctionId inputStateScannerId, string[] legends, double init, double relativeOffset, double min, double max)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsTime, init, min, max, null)
        {
            _relativeOffset = relativeOffset;
            AddLegends(legends);

            _inputStateScannerId = new DisplayIfValidEventAssignerControl(name + ".RelativeControl", regularity, regular, index);
            _inputStateScannerId.DisplayChanged += OnHibernationStateChanged;
            Assigner.TheAssigner.AssignById(_inputStateScannerId, inputStateScannerId);
        }

        private void OnHibernationStateChanged(object sender, ValueEventArgs e)
        {
            var relativeFromScreenSaverEventArgs = e as RealValueEventArgs;
            if (relativeFromScreenSaverEventArgs != null)
            {
                // Example: a source of 1200000 ms with offset -30000 gives 1170000 ms, and a
                // source of 7200000 gives 7170000, the max set by TileScreenSaverFunctions.
                var relativeTime = relativeFromScreenSaverEventArgs.RealValue + _relativeOffset;
                relativeTime = RangeLimitHelper.RangeLimit(relativeTime, MinValue, MaxValue);
                SendToDisplays(new RealValueEventArgs(relativeTime));
            }
        }
    }
}
