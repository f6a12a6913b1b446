/*
 * Exposes a loudness meter's settings as a generic function, wiring together an assigner function,
 * snapshot storage tied to the meter's auto section, and master/slave grouping. Each public setter
 * clones the current settings, changes one field and stores the copy through SetValue.
 * UpdateHardware then hands the work to the meter block by calling CloseFile.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ViewInfo : GenericFunction
    {
        public ViewInfo(
            string name,
            AssignerRegularity regularity,
            int regular,
            int subIndex,
            TreeNodeDesigner meter,
            LoudnessMeterSettingsValueEventArgs initialSettings)

            : base(initialSettings)
        {
            // The meter must be stored before SetFunctions, because the snapshot storage reads its
            // AutoSection there; a null meter would throw at that point.
            meterBlock = meter;

            SetFunctions(
                new NoGenericAssignerFunction(
                    name,
                    regularity,
                    regular,
                    subIndex,
                    this),
                new SnapshotStorageGenericStorage(
                    this,
                    meterBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(
                    this));
        }

        public LoudnessMeterSettingsValueEventArgs ReplaceOptions
        {
            get
            {
                // Returning a clone means callers can edit the settings without touching the
                // stored value until SetValue. When the current value is not loudness meter
                // settings, the cast yields null and every setter below does nothing.
                return ((AssignerArgs)CurrentValue).Clone() as LoudnessMeterSettingsValueEventArgs;
            }
        }

        public void Reduce(double value)
        {
            LoudnessMeterSettingsValueEventArgs ec = ReplaceOptions;

            if (ec != null)
            {
                // Only the absolute target changes; every other setting is carried over from the
                // clone.
                ec.AbsoluteTarget = value;
                SetValue(ec, false);
            }
        }

        public void FindPane(double value)
        {
            LoudnessMeterSettingsValueEventArgs ec = ReplaceOptions;

            if (ec != null)
            {
                ec.RelativeTargetVariance = value;
                SetValue(ec, false);
            }
        }

        public void DisableWindow(double value)
        {
            LoudnessMeterSettingsValueEventArgs ec = ReplaceOptions;

            if (ec != null)
            {
                ec.LiRelativeThreshold = value;
                SetValue(ec, false);
            }
        }

        public void PublishDeployment(double value)
        {
            LoudnessMeterSettingsValueEventArgs ec = ReplaceOptions;

            if (ec != null)
            {
                ec.LraRelativeThreshold = value;
                SetValue(ec, false);
            }
        }

        public void AllocateAction(LoudnessMeterScaleMax value)
        {
            LoudnessMeterSettingsValueEventArgs ec = ReplaceOptions;

            if (ec != null)
            {
                // The scale maximum is stored in its integer form through ToInt, not as the enum
                // value.
                ec.ScaleMaxRelativeToTarget = value.ToInt();
                SetValue(ec, false);
            }
        }

        public void DisableMethod(LoudnessDisplayMode value)
        {
            LoudnessMeterSettingsValueEventArgs ec = ReplaceOptions;

            if (ec != null)
            {
                ec.DisplayMode = value;
                SetValue(ec, false);
            }
        }

        public void OpenDeployment(LoudnessUnitsStyle value)
        {
            LoudnessMeterSettingsValueEventArgs ec = ReplaceOptions;

            if (ec != null)
            {
                ec.UnitsStyle = value;
                SetValue(ec, false);
            }
        }

        private readonly TreeNodeDesigner meterBlock;

        protected override void UpdateHardware()
        {
            // Pushing settings to hardware consists only of calling CloseFile on the meter block.
            meterBlock.CloseFile();
        }
    }
}
