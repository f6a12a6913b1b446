/*
 * A console-wide switch that chooses whether the status bar shows time of day or timecode; it is
 * off by default and kept in console storage. The constructor looks up the status, timecode and
 * time-of-day function groups once. Every value change swaps the group plugged into the status
 * group's time swap point.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;



namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class StatusBarTimeIsTimeOfDayFunction : BoolGenericFunction
    {
        #region Construction and Destruction

        public StatusBarTimeIsTimeOfDayFunction()
            : base(BoolValueEventArgs.False)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    "StatusBarTimeIsTimeOfDay",
                    AssignerRegularity.PerConsole,
                    0,
                    0,
                    new[] { "TIME" },
                    this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));

            m_statusGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(
                new FunctionGroupId("StatusFunctions", AssignerRegularity.PerConsole, 0, 0));

            m_timeCodeGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(
                new FunctionGroupId("StatusBarTimeCodeFunctions", AssignerRegularity.PerConsole, 0, 0));

            m_timeOfDayGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(
                new FunctionGroupId("StatusBarTimeOfDayFunctions", AssignerRegularity.PerConsole, 0, 0));
        }

        #endregion

        #region Overrides of BoolAssignerFunction

        protected override void UpdateHardware()
        {
            // Example: value true swaps in the time-of-day group and false puts back the timecode
            // group, so the default false means timecode.
            m_statusGroup.Swap("StatusTimeSwapPoint",
                                         CurrentBoolValue.BoolValue
                                             ? m_timeOfDayGroup
                                             : m_timeCodeGroup);
        }
        #endregion

        #region Fields

        /// <summary>
        /// Only the status group is changed; the other two are the candidates swapped into it.
        /// </summary>
        private readonly FunctionGroup m_statusGroup;
        private readonly FunctionGroup m_timeCodeGroup;
        private readonly FunctionGroup m_timeOfDayGroup;

        #endregion
    }
}
