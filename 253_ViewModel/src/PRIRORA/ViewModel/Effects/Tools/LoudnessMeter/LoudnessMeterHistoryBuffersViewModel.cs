/*
 * Keeps one history buffer for each of up to 64 meter slots and fills the buffers from one static
 * timer shared by all instances. On each tick, every active slot refreshes its metered value and
 * writes it with the current time. Two event controls created in LoadInScope drive slot state: a
 * change in a slot's reset count resets its buffer, and a slot that becomes inactive stops its
 * buffer. Changes to the combined meter's bars rebind each metered value to its bar.
 * MakeInitialAssignments uses the event controls, so LoadInScope must run first. _bufferLock keeps
 * timer writes apart from resets and stops.
 */
using System;
using System.ComponentModel;
using System.Timers;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Effects.Tools.LoudnessMeter
{
    public class LoudnessMeterHistoryBuffersViewModel : PRIRORA.UIFramework.ViewModel, ILoadsInAssignerScope, IMakesInitialAssignments
    {
        /// <summary>
        /// The Description text of each member is used to build control name prefixes and function
        /// names.
        /// </summary>
        public enum Type
        {
            [Description("Momentary")]
            Momentary,
            [Description("ShortTerm")]
            ShortTerm,
        }

        public const int MaxMeters = 64;

        private const double MinMeterUpdateMs = 100;
        /// <summary>
        /// A floor of 100 ms limits how fast the timer ticks, and through BufferSize it also bounds
        /// the history length.
        /// </summary>
        public static readonly double MeterUpdateMs = Math.Max(MeterSettings.METER_UPDATE_MS, MinMeterUpdateMs);

        private MeterViewModel _combinedMeters;
        /// <summary>
        /// The timer is static, so every instance adds its own Elapsed handler to the same timer
        /// and is refreshed on each tick. System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, which is why the lock is needed.
        /// </summary>
        private static readonly Timer GlobalRefreshTimer = new Timer(MeterUpdateMs);

        private readonly Type _type;
        private EventAssignerControl _combinedResetCount;
        private EventAssignerControl _combinedActive;

        /// <summary>
        /// These four arrays run in parallel and are all indexed by meter slot, from 0 to MaxMeters
        /// - 1.
        /// </summary>
        private readonly LoudnessMeterHistoryBuffer[] _buffers = new LoudnessMeterHistoryBuffer[MaxMeters];
        private readonly MeteredValue[] _accessCounters = new MeteredValue[MaxMeters];
        private readonly int[] _accessCounts = new int[MaxMeters];
        private readonly bool[] _combinedActiveStatus = new bool[MaxMeters];
        private readonly object _bufferLock = new object();

        public LoudnessMeterHistoryBuffersViewModel(Type type)
        {
            _type = type;
            for (int i = 0; i < MaxMeters; i++)
            {
                // The null value of -999 matches the buffer's empty marker. Readings are converted
                // to LUFS and summed across slots.
                _accessCounters[i] = new MeteredValue { NullValue = -999, ConversionMethod = MeteredValue.SlotValueConversionMethod.LoudnessInLufs, CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Sum };
                _buffers[i] = new LoudnessMeterHistoryBuffer();
            }
            CombinedMeters = new MeterViewModel{MaxDisplayBars = MaxMeters};
            CombinedMeters.PropertyChanged += Combined_PropertyChanged;
            GlobalRefreshTimer.Elapsed += GlobalRefreshTimer_Elapsed;
            // Only the first instance starts the timer; later instances just add their handler.
            if (!GlobalRefreshTimer.Enabled)
            {
                GlobalRefreshTimer.Enabled = true;
            }
        }

        public LoudnessMeterHistoryBuffer[] Buffers { get { return _buffers; } }

        public MeterViewModel CombinedMeters
        {
            get { return _combinedMeters; }
            private set { _combinedMeters = value; }
        }

        /// <summary>
        /// Only changes to the SingleMeterBars property matter here. Slots beyond the current bar
        /// count get a null MeterInfo.
        /// </summary>
        void Combined_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("SingleMeterBars"))
            {
                return;
            }
            var singleMeterBars = CombinedMeters.SingleMeterBars;
            for (int i = 0; i < MaxMeters; i++)
            {
                _accessCounters[i].MeterInfo = i < singleMeterBars.Count ? singleMeterBars[i] : null;
            }
        }

        /// <summary>
        /// A slot's buffer is reset only when its count differs from the stored one. Slots missing
        /// from a shorter list are treated as 0. For example, a stored count of 3 with a new value
        /// of 4 resets that buffer, while equal counts leave it untouched.
        /// </summary>
        void ValueChanged__CombinedResetCount(object sender, ValueEventArgs e)
        {
            var messageEvent = e as IntListValueEventArgs;
            if (messageEvent == null)
            {
                return;
            }
            var newCompensatorReadingAge = messageEvent.IntListValue;
            for (int i = 0; i < MaxMeters; i++)
            {
                int newValue = i < newCompensatorReadingAge.Count ? newCompensatorReadingAge[i] : 0;
                if (_accessCounts[i] == newValue)
                {
                    continue;
                }
                _accessCounts[i] = newValue;
                lock (_bufferLock)
                {
                    _buffers[i].Reset();
                }
            }
        }

        /// <summary>
        /// Slots missing from the list count as inactive. Turning a slot off calls Stop, so when it
        /// becomes active again the first write records a zero gap instead of the length of the
        /// pause.
        /// </summary>
        void ValueChanged__CombinedActive(object sender, ValueEventArgs e)
        {
            var messageEvent = e as BoolListValueEventArgs;
            if (messageEvent == null)
            {
                return;
            }

            var newCurrentMeters = messageEvent.BoolListValue;
            for (int i = 0; i < MaxMeters; i++)
            {
                bool newValue = i < newCurrentMeters.Count && newCurrentMeters[i];
                if (_combinedActiveStatus[i] == newValue)
                {
                    continue;
                }
                // The flag change and Stop happen under the lock, so a timer tick cannot write to
                // the slot between the two.
                lock (_bufferLock)
                {
                    _combinedActiveStatus[i] = newValue;
                    if (!_combinedActiveStatus[i])
                    {
                        _buffers[i].Stop();
                    }
                }
            }
        }

        void GlobalRefreshTimer_Elapsed(object sender, EventArgs e)
        {
            if (_combinedActiveStatus == null)
            {
                return;
            }
            for (int i = 0; i < MaxMeters; i++)
            {
                // The lock is taken once per slot rather than for the whole pass, so event
                // handlers can run between slots.
                lock (_bufferLock)
                {
                    if (!_combinedActiveStatus[i])
                    {
                        continue;
                    }
                    _accessCounters[i].Refresh();
                    _buffers[i].WriteNewValue(_accessCounters[i].Value, DateTime.Now);
                }
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Control names get a prefix built from the type's description, which keeps Momentary
            // and ShortTerm controls apart.
            AssignerScope childScope = new AssignerScope(assignerScope) { NamePrefix = "LoudnessMeter" + _type.ToDescription() + "HistoryBuffer." };
            childScope.BuildAssignerControl(CombinedMeters, "CombinedMeters");
            _combinedResetCount = new EventAssignerControl(childScope.NamePrefix + "CombinedResetCount", childScope.Regularity, childScope.Regular, childScope.Index);
            _combinedResetCount.DisplayChanged += ValueChanged__CombinedResetCount;
            _combinedActive = new EventAssignerControl(childScope.NamePrefix + "CombinedActive", childScope.Regularity, childScope.Regular, childScope.Index);
            _combinedActive.DisplayChanged += ValueChanged__CombinedActive;
        }


        /// <summary>
        /// The function ids use a PowerHistory name that is separate from the HistoryBuffer control
        /// prefix. This method needs the controls created by LoadInScope.
        /// </summary>
        public void MakeInitialAssignments()
        {
            Assigner.TheAssigner.AssignById(CombinedMeters.ControlId, AssignerControlLocation.Parameter0,
                                            new FunctionId("LoudnessMeter" + _type.ToDescription() + "PowerHistory.CombinedMeters"),
                                            AssignerFunctionLocation.AssignerControlsBuildUserInterface);
            Assigner.TheAssigner.AssignById(_combinedActive, new FunctionId("LoudnessMeter" + _type.ToDescription() + "PowerHistory.CombinedActive"),
                                            AssignerFunctionLocation.AssignerControlsBuildUserInterface);
            Assigner.TheAssigner.AssignById(_combinedResetCount, new FunctionId("LoudnessMeter" + _type.ToDescription() + "PowerHistory.CombinedResetCount"),
                                            AssignerFunctionLocation.AssignerControlsBuildUserInterface);
        }
    }
}
