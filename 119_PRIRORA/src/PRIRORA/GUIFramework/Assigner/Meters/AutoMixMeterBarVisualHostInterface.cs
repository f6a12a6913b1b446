/*
 * Drives one meter bar from the quietest of several raw channel levels. UpdateMeter has
 * CalculateMeterLevel take the minimum dB across the first bar info's entries. It maps that value
 * to a fill proportion for the current display type, scales it to the bar height, clamps it and
 * rounds it up. The renderer hears about the result only when the pixel value changes.
 * InitialiseHostedVisuals creates that renderer, and every brush and dimension call goes to it, so
 * it must run first. All instances share one static DispatcherTimer, exposed as Timer, which is
 * not created in design mode.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class AutoMixMeterBarVisualHostInterface : MeterVisualHostInterface
    {
        /// <summary>
        /// Level used whenever no entry gives a usable reading; it is also the starting value and
        /// the value InitialiseMeterValue resets to.
        /// </summary>
        private const double NoSignalLevelDb = -43;
        /// <summary>
        /// One timer per class, shared by every instance; it stays null in design mode because the
        /// static constructor skips creating it.
        /// </summary>
        private static readonly DispatcherTimer MeterTimer;
        private double meterLevelDb = AutoMixMeterBarVisualHostInterface.NoSignalLevelDb;
        private double meterFillProportion;
        private double meterFill;
        private IHandlesMeterBarUpdates meterBarUpdateHandler;
        private double meterWidth;
        /// <summary>
        /// Last whole-pixel fill sent to the renderer; each update compares against it so an
        /// unchanged fill makes no renderer call.
        /// </summary>
        private double currentFill;
        private MeterDisplayType meterDisplayType = MeterDisplayType.PathAutoMix;

        // Needs to be created before any MetersVisualCreator singleton functions are called by static constructor of derived classes
        static AutoMixMeterBarVisualHostInterface()
        {
            if (!ProcessUtil.IsInDesignMode)
                MeterTimer = Singleton<MetersVisualCreator>.Instance.CreateDispatcherTimer(MeterSettings.MeterUpdateMs);
        }

        private readonly List<SingleMeterBarInfo> meterBarInfos = new List<SingleMeterBarInfo>();

        private double meterHeight;

        private SingleMeterBarInfo FirstMeterBarInfo
        {
            get
            {
                if (meterBarInfos.Count > 0)
                    return meterBarInfos[0];

                return null;
            }
        }


        /// <summary>
        /// Copied from the static field per instance; the static constructor has already run by
        /// then, so the timer is set unless in design mode.
        /// </summary>
        protected override DispatcherTimer Timer { get; } = MeterTimer;

        public void InitialiseHostedVisuals(VisualWrapper barMaskWrapper)
        {
            // CreateMeterBarRenderer is passed as the factory, and it is what assigns
            // meterBarUpdateHandler for the setters and InternalSetMeterDimensions.
            Singleton<MetersVisualCreator>.Instance.CreateHostedFrameworkElement(CreateMeterBarRenderer, barMaskWrapper);
        }

        public void SetBarMaskBrush(Brush barBrush)
        {
            // Deferred to the local dispatcher; meterBarUpdateHandler must already exist when the
            // action runs.
            InvokeOnLocalDispatcher(() => { meterBarUpdateHandler.UpdateBarMaskBrush(barBrush); });
        }

        public void SetMeterBarBackgroundBrush(Brush bgndBrush)
        {
            InvokeOnLocalDispatcher(() => { meterBarUpdateHandler.UpdateBarBgndBrush(bgndBrush); });
        }

        protected override void InitialiseMeterValue()
        {
            meterLevelDb = NoSignalLevelDb;
        }

        protected override void InternalSetMeterDimensions(double width, double height)
        {
            meterWidth = width;
            meterHeight = height;
            meterBarUpdateHandler.UpdateMeterBarDimensions(width, height);
        }

        protected override void InternalSetMeterBarInfo(SingleMeterBarInfo[] barInfo)
        {
            meterBarInfos.Clear();
            meterBarInfos.AddRange(barInfo);
            // Only sets the level back to NoSignalLevelDb; the bar itself changes on the next
            // UpdateMeter.
            InitialiseMeterValue();
        }

        protected override void InternalSetMeterDisplayType(MeterDisplayType meterDisplayType)
        {
            this.meterDisplayType = meterDisplayType;
        }

        protected override void UpdateMeter()
        {
            CalculateMeterLevel();

            // Convert to meter bar fill value
            meterFillProportion = MeterTableScale.GetMeterFill(meterLevelDb, meterDisplayType);

            // scale fill proportion by meter bar area
            meterFill = meterFillProportion * meterHeight;

            // Clamp calculation to fill area
            if (meterFill > meterHeight - 1)
                meterFill = meterHeight - 1;

            // The upper clamp keeps one pixel free: with height 100, a proportion of 1.0 gives
            // 100, clamped to 99; negative results become 0.
            if (meterFill < 0)
                meterFill = 0;

            // Rounding up to whole pixels means, for example, 42.3 and 42.9 both give 43, so
            // movement within one pixel triggers no redraw.
            double actualFill = System.Math.Ceiling(meterFill);

            if (!actualFill.Equals(currentFill))
            {
                currentFill = actualFill;

                meterBarUpdateHandler.UpdateMeterBarLevel(currentFill);
            }
        }

        private void CalculateMeterLevel()
        {
            double? adjustedLevel = null;
            // Only the first bar info is read; with none, the level falls back to NoSignalLevelDb.
            if (FirstMeterBarInfo != null)
                foreach (var meterEntry in FirstMeterBarInfo.MeterEntries)
                {
                    double channelLevel = MeterSlots.GetRawMeterValue(meterEntry);
                    // NaN, zero and negative readings are skipped because Log10 of them is NaN or
                    // negative infinity.
                    if (!double.IsNaN(channelLevel) && channelLevel > 0)
                    {
                        // Amplitude to decibels: 1.0 gives 0 dB, 0.5 gives about -6.02 dB.
                        double meterLevel = 20 * System.Math.Log10(channelLevel);
                        // Keeps the lowest level: entries 0.5 and 0.25 give -6.02 and -12.04, so
                        // -12.04 is used.
                        adjustedLevel = adjustedLevel.HasValue ? System.Math.Min(adjustedLevel.Value, meterLevel) : meterLevel;
                    }
                }

            meterLevelDb = adjustedLevel ?? NoSignalLevelDb;
        }

        private FrameworkElement CreateMeterBarRenderer()
        {
            // The renderer may be created only once per instance.
            PriroraAssert.Assert(meterBarUpdateHandler == null);
            MeterBarRenderer suite = new MeterBarRenderer(MaskDrawDirection.TopToBottom);
            meterBarUpdateHandler = suite;
            return suite;
        }
    }
}
