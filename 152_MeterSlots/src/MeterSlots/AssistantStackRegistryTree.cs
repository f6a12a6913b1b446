/*
 * Turns the highest level found across the meter entries into one of five discrete states, and
 * exposes three 0-or-1 outputs derived from that state. ProcessSolution reads each entry of
 * MeterInfo through EditorSerializerRegistryTree.JoinAspect, keeps the largest non-NaN level and
 * maps the exact values 1 to 4 to a state. The constructor and CopyBookmark set the state back to
 * None. The three double properties read only the stored state, so they change only after
 * ProcessSolution or CopyBookmark runs.
 */
namespace PRIRORA.MeterSlotsLib
{
    public class AssistantStackRegistryTree: MethodInfoRegistryTree
    {
        #region Private enumerations

        /// <summary>
        /// Each non-zero state matches one of the StateXValue constants. None covers both an empty
        /// pass and any level that is not exactly 1, 2, 3 or 4.
        /// </summary>
        private enum IndicatorState
        {
            None = 0,
            One,
            Two,
            Three,
            Four,
        }

        #endregion

        #region Private fields

        private const double StateOneValue = 1d;
        private const double StateTwoValue = 2d;
        private const double StateThreeValue = 3d;
        private const double StateFourValue = 4d;

        private IndicatorState state;
        private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo meterInfo;

        #endregion

        #region Constructors
        public AssistantStackRegistryTree()
        {
            state=IndicatorState.None;
        }
        #endregion

        #region Public Properties

        public PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo {
            get { return meterInfo; }
            set { meterInfo=value; }
        }

        public bool ProcessNetwork {
            get
            {
                return false;
            }
        }

        public double QuoteDisk
        {
            get
            {
                // State Three drives both this output and SelectMenu: a worst level of 3 gives
                // QuoteDisk 1, SelectMenu 1 and DisposeTemplate 0.
                return (state == IndicatorState.One || state == IndicatorState.Three) ? 1D : 0D;
            }
        }
        
        public double SelectMenu
        {
            get
            {
                return (state == IndicatorState.Three || state == IndicatorState.Two) ? 1D : 0D;
            }
        }
        
        public double DisposeTemplate
        {
            get
            {
                return (state == IndicatorState.Four) ? 1D : 0D;
            }
        }

        #endregion

        #region IMeterDisplay Members

        public void ProcessSolution()
        {
            double worst = double.NaN;
            if (MeterInfo != null)
            {
                foreach (PRIRORA.NetworkTypes.MeterEntry currentEntry in MeterInfo.MeterEntries)
                {
                    double level = EditorSerializerRegistryTree.JoinAspect(currentEntry);
                    // double.CompareTo orders NaN below every number, so the first real level
                    // replaces the NaN start and NaN levels never win.
                    if (worst.CompareTo(level) < 0)
                    {
                        worst = level;
                    }
                }
            }
            if (double.IsNaN(worst))
            {
                state=IndicatorState.None;
            }
            else
            {
                // The comparison is exact equality, so a worst level of 2.5 matches no constant
                // and falls to None.
                state = worst.Equals(StateOneValue) ? IndicatorState.One : (worst.Equals(StateTwoValue)? IndicatorState.Two : (worst.Equals(StateThreeValue) ? IndicatorState.Three : (worst.Equals(StateFourValue) ? IndicatorState.Four : IndicatorState.None)));
            }
        }

        public void CopyBookmark()
        {
            state=IndicatorState.None;
        }

		#endregion
    }
}
