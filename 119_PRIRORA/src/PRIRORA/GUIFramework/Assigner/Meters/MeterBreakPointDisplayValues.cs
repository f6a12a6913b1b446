using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// The meters' warning and caution break points, read from the system settings' meter colour
    /// break points: the first is the warning point, the second the caution point. A break point
    /// is disabled when the options give no such break point, no settings viewer exists yet, or
    /// its Enabled setting is off.
    /// </summary>
    public static class MeterBreakPointDisplayValues
    {
        private const int WarningBreakPointIndex = 0;
        private const int CautionBreakPointIndex = 1;

        /// <summary>
        /// The break points of one display type, as fills of its scale (0 bottom, 1 top).
        /// </summary>
        public class SectionBreakPoints
        {
            public double WarningPoint { get; set; }
            public double CautionPoint { get; set; }
            public bool WarningPointDisabled { get; set; }
            public bool CautionPointDisabled { get; set; }
        }

        /// <summary>
        /// A disabled break point keeps a fill of 0.
        /// </summary>
        public static SectionBreakPoints GetSectionBreakPoints(MeterDisplayType meterDisplayType)
        {
            var breakPoints = new SectionBreakPoints
            {
                WarningPointDisabled = GetIsWarningBreakPointDisabled(),
                CautionPointDisabled = GetIsCautionBreakPointDisabled()
            };
            if (!breakPoints.WarningPointDisabled)
            {
                breakPoints.WarningPoint = MeterTableScale.GetMeterFill(GetWarningBreakPointDbValue(), meterDisplayType);
            }
            if (!breakPoints.CautionPointDisabled)
            {
                breakPoints.CautionPoint = MeterTableScale.GetMeterFill(GetCautionBreakPointDbValue(), meterDisplayType);
            }
            return breakPoints;
        }

        public static bool GetIsWarningBreakPointDisabled()
        {
            return !GetIsBreakPointEnabled(WarningBreakPointIndex);
        }

        public static bool GetIsCautionBreakPointDisabled()
        {
            return !GetIsBreakPointEnabled(CautionBreakPointIndex);
        }

        public static double GetWarningBreakPointDbValue()
        {
            return GetBreakPointDbValue(WarningBreakPointIndex);
        }

        public static double GetCautionBreakPointDbValue()
        {
            return GetBreakPointDbValue(CautionBreakPointIndex);
        }

        private static bool GetIsBreakPointEnabled(int index)
        {
            var breakPoint = GetBreakPoint(index);
            return breakPoint != null && breakPoint.Item1.GetBoolValue();
        }

        /// <summary>
        /// 0 dB when the break point does not exist.
        /// </summary>
        private static double GetBreakPointDbValue(int index)
        {
            var breakPoint = GetBreakPoint(index);
            return breakPoint != null ? breakPoint.Item2.GetRealValue() : 0.0;
        }

        private static Tuple<BoolSettingViewer, RealSettingViewer> GetBreakPoint(int index)
        {
            var settingsViewer = SystemSettingsViewer.TheSettingsViewer;
            if (settingsViewer == null || index >= Options.Options.NumberOfMeterColourBreakPoints)
            {
                return null;
            }
            return settingsViewer.MeterBreakPoints[index];
        }
    }
}
