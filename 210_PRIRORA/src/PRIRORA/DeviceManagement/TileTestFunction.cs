/*
 * Base for assigner functions that react to tile test mode. It gives subclasses shared on and off
 * LED values, trace sources and a soak-colour update sent to displays.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.DeviceManagement
{
    /// <summary>
    /// Base for tile functions driven by test mode; setting TestMode always triggers
    /// OnTestModeChanged.
    /// </summary>
    public abstract class TileTestFunction : AssignerFunction
    {
        /// <summary>
        /// All instances share this value: LED on and green, with the other colour argument left
        /// NotSet.
        /// </summary>
        protected static readonly ValueEventArgs LedArgsOn =
            LedValueEventArgs.Create(
                LedStatus.On,
                LedColourType.Green,
                LedColourType.NotSet);
        
        protected static readonly ValueEventArgs LedArgsOff = LedValueEventArgs.Off;

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileTestFunction", SourceLevels.Warning);
        protected static readonly SeverityTraceSource s_testModeTrace = new SeverityTraceSource("TileTestFunction.TestMode", SourceLevels.Warning);
        
        private TileTestModeType _testMode;

        internal abstract void OnTestModeChanged();

        protected TileTestFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, ValueEventArgs initialValue = null) 
            : base(name, regularity, regular, index, displayAs, initialValue)
        {
        }

        public virtual TileTestModeType TestMode
        {
            get => _testMode;
            set
            {
                // The handler runs even when the value is unchanged, and it runs after the field
                // is stored, so it reads the new mode.
                _testMode = value;
                OnTestModeChanged();
            }
        }

        /// <summary>
        /// TestMode's soak timer calls this with each colour in turn, and it sends an on LED in
        /// that colour to the displays.
        /// </summary>
        public virtual void UpdateSoakColour(LedColourType colour)
        {
            SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour, LedColourType.NotSet));
        }
    }
}
