using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A meter: the bars its function's meter prepare asks for, grouped into at most
    /// MaxDisplayBars bars (sources above the listener go to MaxSecondaryDisplayBars bars of their
    /// own when that is set). The levels themselves come from the meter slots of each bar's
    /// entries.
    /// </summary>
    public class MeterViewModel : AssignerControlViewModel
    {
        private static readonly List<MeterFormatConverter.SingleMeterBarInfo> NoBars = new List<MeterFormatConverter.SingleMeterBarInfo>();

        private PrepareEventArgs lastPrepare;
        private int maxDisplayBars;
        private int maxSecondaryDisplayBars;
        private bool showOverload = true;
        private List<MeterFormatConverter.SingleMeterBarInfo> singleMeterBars = NoBars;

        public int MaxDisplayBars
        {
            get { return maxDisplayBars; }
            set
            {
                if (value == maxDisplayBars)
                    return;
                maxDisplayBars = value;
                OnPropertyChanged(nameof(MaxDisplayBars));
                UpdateBars();
            }
        }

        public int MaxSecondaryDisplayBars
        {
            get { return maxSecondaryDisplayBars; }
            set
            {
                if (value == maxSecondaryDisplayBars)
                    return;
                maxSecondaryDisplayBars = value;
                OnPropertyChanged(nameof(MaxSecondaryDisplayBars));
                UpdateBars();
            }
        }

        /// <summary>Whether the meter shows its overload indication.</summary>
        public bool ShowOverload
        {
            get { return showOverload; }
            set
            {
                if (value == showOverload)
                    return;
                showOverload = value;
                OnPropertyChanged(nameof(ShowOverload));
            }
        }

        /// <summary>The bars to show; empty while the function prepares no meter.</summary>
        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return singleMeterBars; }
            private set
            {
                singleMeterBars = value;
                OnPropertyChanged(nameof(SingleMeterBars));
                OnSingleMeterBarsChanged();
            }
        }

        /// <summary>Called once the bars are set, for a meter that reads its levels from them.</summary>
        protected virtual void OnSingleMeterBarsChanged()
        {
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            lastPrepare = prepareEventArgs;
            UpdateBars();
        }

        private void UpdateBars()
        {
            if (!(lastPrepare is MeterPrepareEventArgs))
            {
                if (singleMeterBars.Count != 0)
                    SingleMeterBars = NoBars;
                return;
            }
            List<MeterFormatConverter.SingleMeterBarInfo> displayBars;
            List<MeterFormatConverter.SingleMeterBarInfo> secondaryDisplayBars;
            MeterFormatConverter.ProcessPrepareData(lastPrepare, MaxDisplayBars, MaxSecondaryDisplayBars, out displayBars, out secondaryDisplayBars);
            SingleMeterBars = displayBars;
        }
    }
}
