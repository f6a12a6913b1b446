/*
 * Creates one mute-group master switch per mute-group regular and registers each with this
 * console-wide processing block. Callers can then reach a master's function, or its reset, by
 * regular.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
// ReSharper disable once InconsistentNaming
    class DockingPaneLoader : ProcessingBlock
    {
        public DockingPaneLoader()
            : base(AssignerRegularity.PerConsole, 0, AutoSection.MuteGroup, 
            StandardLedColours.MuteMaster, true, false)
        {
            _min = AssignerRegularityHelper.Min(AssignerRegularity.PerMuteGroup);
            _max = AssignerRegularityHelper.Max(AssignerRegularity.PerMuteGroup);

            // The array is indexed by the regular itself, so it is sized _max + 1 and entries
            // below _min stay null; asking for a regular outside _min.._max therefore fails.
            _masters = new NodeSerializer[_max + 1];
            for (int regular = _min; regular <= _max; ++regular)
            {
                _masters[regular] = new NodeSerializer(regular, this);
                StoreFunction(_masters[regular]);
            }
        }

        public static SeverityTraceSource TraceSource = new SeverityTraceSource("MuteGroupMasters");

        public GenericFunction NavigateStream(int regular)
        {
            return _masters[regular].GenericAssignerFunction.GenericFunction;
        }
        /// <summary>
        /// Delegates to the master's ToggleLine, which resets the value only when the master has no
        /// slaves.
        /// </summary>
        public void ExitCondition(int regular)
        {
            _masters[regular].ToggleLine();
        }


        #region Member data

        private readonly int _min;
        private readonly int _max;
        private readonly NodeSerializer[] _masters;

        #endregion

    }

    // ReSharper restore InconsistentNaming
}
