/*
 * Draws a compressor meter bar, vertical by default and horizontal when set, from a
 * MeteredCompressorLevel that supplies the fill proportion for the chosen display type.
 * UpdateMeter refreshes that level, and UpdateMeterLevel turns the proportion into pixels along
 * the bar. It clamps the result, rounds it up and sends it only on a real change. The renderer
 * comes from InitialiseHostedVisuals or from SetMaskUpdateHandler, and only one of them may supply
 * it. It must exist before brushes, orientation or dimensions are set. All instances share one
 * static DispatcherTimer, which is not created in design mode.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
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
    public class CompressorMeterBarVisualHostInterface : MeterVisualHostInterface
    {
        /// <summary>
        /// Compared against the change in rounded pixel level; because levels are whole numbers,
        /// any one-pixel move exceeds it.
        /// </summary>
        private const double MeterFillProportionChangeThreshold = 0.1;
        private const double NoLevel = 0;
        private double currentMeterLevel;
        private double meterWidth;
        private double meterHeight;
        private IHandlesMeterBarUpdates meterBarUpdateHandler;
        private static readonly DispatcherTimer MeterTimer;

        // Needs to be created before any MetersVisualCreator singleton functions are called by static constructor of derived classes
        static CompressorMeterBarVisualHostInterface()
        {
            if (!ProcessUtil.IsInDesignMode)
                MeterTimer = Singleton<MetersVisualCreator>.Instance.CreateDispatcherTimer(MeterSettings.MeterUpdateMs);
        }

        public CompressorMeterBarVisualHostInterface(MeterDisplayType displayType)
        {
            MeterOrientation = Orientation.Vertical;
            // The level starts at NoLevel with the display type given here;
            // InternalSetMeterDisplayType can change it later.
            MeteredLevel = new MeteredCompressorLevel(NoLevel, displayType);
        }

        protected override DispatcherTimer Timer => CompressorMeterBarVisualHostInterface.MeterTimer;

        private MeteredCompressorLevel MeteredLevel { get; }

        public void SetBarMaskBrush(Brush barBrush)
        {
            InvokeOnLocalDispatcher(() => { meterBarUpdateHandler.UpdateBarMaskBrush(barBrush); });
        }

        public void SetBarBgndBrush(Brush barBrush)
        {
            InvokeOnLocalDispatcher(() => { meterBarUpdateHandler.UpdateBarBgndBrush(barBrush); });
        }

        public void InitialiseHostedVisuals(VisualWrapper barMaskWrapper)
        {
            Singleton<MetersVisualCreator>.Instance.CreateHostedFrameworkElement(CreateMeterBarRenderer, barMaskWrapper);
        }

        public void SetMaskUpdateHandler(IHandlesMeterBarUpdates maskHandler)
        {
            // Asserts no handler yet, so this and InitialiseHostedVisuals are alternative ways to
            // supply the renderer, not both.
            PriroraAssert.Assert((meterBarUpdateHandler == null));
            meterBarUpdateHandler = maskHandler;
        }


        protected override void InternalSetMeterDisplayType(MeterDisplayType meterDisplayType)
        {
            MeteredLevel.DisplayType = meterDisplayType;
        }

        protected override void InternalSetOrientation(Orientation orientation)
        {
            base.InternalSetOrientation(orientation);
            // Horizontal draws left to right, any other orientation bottom to top.
            meterBarUpdateHandler.UpdateDrawDirection(
                orientation == Orientation.Horizontal ? MaskDrawDirection.LeftToRight : MaskDrawDirection.BottomToTop);
        }

        protected override void UpdateMeter()
        {
            MeteredLevel.Refresh();

            UpdateMeterLevel();
        }

        protected override void InitialiseMeterValue()
        {
            // No Refresh here, so the current proportion is redrawn against the latest dimensions
            // or bar info.
            UpdateMeterLevel();
        }

        protected override void InternalSetMeterDimensions(double width, double height)
        {
            meterWidth = width;
            meterHeight = height;
            meterBarUpdateHandler.UpdateMeterBarDimensions(width, height);
        }

        protected override void InternalSetMeterBarInfo(SingleMeterBarInfo[] barInfo)
        {
            // Requires a non-empty array; only the first bar info is used.
            MeteredLevel.MeterInfo = barInfo[0];

            InitialiseMeterValue();
        }

        private FrameworkElement CreateMeterBarRenderer()
        {
            PriroraAssert.Assert(meterBarUpdateHandler == null);
            MeterBarRenderer suite = new MeterBarRenderer(MaskDrawDirection.BottomToTop);
            meterBarUpdateHandler = suite;
            return suite;
        }

        private void UpdateMeterLevel()
        {
            // Convert to meter bar fill value
            double meterFillProportion = MeteredLevel.MeterFillProportion;


            // Fill is measured along whichever dimension matches the orientation. Example:
            // proportion 0.456 on a 200-pixel bar gives 91.2, rounded up to 92. A proportion of
            // 1.2 gives 240, clamped to 199.
            double meterBarLength = (MeterOrientation == Orientation.Horizontal) ? meterWidth : meterHeight;

            // scale fill proportion by meter bar area
            double meterLevel = System.Math.Ceiling(System.Math.Max(System.Math.Min(meterFillProportion * meterBarLength, meterBarLength - 1), 0));

            // currentMeterLevel starts at 0, so a first level of 0 sends nothing to the renderer.
            if (System.Math.Abs(meterLevel - currentMeterLevel) > MeterFillProportionChangeThreshold)
            {
                currentMeterLevel = meterLevel;
                meterBarUpdateHandler.UpdateMeterBarLevel(currentMeterLevel);
            }
        }
    }
}
