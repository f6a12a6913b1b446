/*
 * Adds three compressor meters, for the low, mid and high bands, to the multiband compressor view
 * model for the tablet bridge. LoadInScope registers them with the assigner after the base
 * registration and sets each one to the small compressor display type. UpdateCompMeterValues then
 * copies all three meters' levels into double[] properties whose setters raise change
 * notifications.
 */
using PRIRORA.Effects.ViewModels;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletMultiBandCompViewModel : PRIRORA.Effects.ViewModels.Dynamics.MultiBandCompViewModel, ILoadsInAssignerScope
    {
        #region MeterSlots
        public TabletMeteredCompressionLevel CompMeterLow { get; private set; }
        public TabletMeteredCompressionLevel CompMeterMid { get; private set; }
        public TabletMeteredCompressionLevel CompMeterHigh { get; private set; }

        /// <summary>
        /// Null until UpdateCompMeterValues first runs; like the other two arrays, it is written
        /// only there and notifies on every assignment.
        /// </summary>
        private double[] m_compMeterValueLow;
        public double[] CompMeterValueLow
        {
            get { return m_compMeterValueLow; }
            private set
            {
                m_compMeterValueLow = value;
                OnPropertyChanged(nameof(CompMeterValueLow));
            }
        }
        private double[] m_compMeterValueMid;
        public double[] CompMeterValueMid
        {
            get { return m_compMeterValueMid; }
            private set
            {
                m_compMeterValueMid = value;
                OnPropertyChanged(nameof(CompMeterValueMid));
            }
        }
        private double[] m_compMeterValueHigh;
        public double[] CompMeterValueHigh
        {
            get { return m_compMeterValueHigh; }
            private set
            {
                m_compMeterValueHigh = value;
                OnPropertyChanged(nameof(CompMeterValueHigh));
            }
        }
        #endregion

        /// <summary>
        /// The meters are created here so that LoadInScope and UpdateCompMeterValues can use them
        /// without null checks.
        /// </summary>
        public TabletMultiBandCompViewModel() : base()
        {
            CompMeterLow = new TabletMeteredCompressionLevel();
            CompMeterMid = new TabletMeteredCompressionLevel();
            CompMeterHigh = new TabletMeteredCompressionLevel();
        }

        /// <summary>
        /// Hides the base LoadInScope rather than overriding it, so a call made through a
        /// base-class reference runs only the base version and skips these meters.
        /// </summary>
        public new void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>
            {
                {CompMeterLow, "TabCompMeterLow"},
                {CompMeterMid, "TabCompMeterMid"},
                {CompMeterHigh, "TabCompMeterHigh"},
            });

            // The display type is set after the meters are registered, and all three bands use the
            // same compressor small style.
            CompMeterLow.SetMeterDisplayType(MeterSlotsLib.MeterDisplayType.CompressorSmall);
            CompMeterMid.SetMeterDisplayType(MeterSlotsLib.MeterDisplayType.CompressorSmall);
            CompMeterHigh.SetMeterDisplayType(MeterSlotsLib.MeterDisplayType.CompressorSmall);
        }
        #region method(s)
        /// <summary>
        /// Refreshes all three bands together, raising three separate notifications in low, mid,
        /// high order.
        /// </summary>
        public void UpdateCompMeterValues()
        {
            CompMeterValueLow = CompMeterLow.GetMeterLevelsAsDoubleArray();
            CompMeterValueMid = CompMeterMid.GetMeterLevelsAsDoubleArray();
            CompMeterValueHigh = CompMeterHigh.GetMeterLevelsAsDoubleArray();
        }
        #endregion
    }
}
