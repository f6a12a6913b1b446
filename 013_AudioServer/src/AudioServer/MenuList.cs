#region Using

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements the main monitor dim switch
    /// </summary>
    internal class MenuList : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs _valueEventArgs = BoolValueEventArgs.False;
        private static readonly string[] _legendFormats = { "Dim", "Dim State" };
        /// <summary>
        /// The names look reversed: offValue is a steady green LED and is used when ReplaceActivity
        /// gets true.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue offValue = new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.Green, LedColourType.NotSet);
        /// <summary>
        /// onValue flashes slowly with no colour and is used when ReplaceActivity gets false.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue onValue = new SwitchGenericAssignerFunction.LedValue(LedStatus.Flash, LedColourType.NotSet, LedColourType.NotSet);
        private readonly BitmapInfo _mainMonitorSection;
        private readonly SwitchGenericAssignerFunction _switchGenericAssignerFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuList"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">The main monitor.</param>
        public MenuList(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo mainMonitorSection)
            : base(_valueEventArgs, false)
        {
            _mainMonitorSection = mainMonitorSection;
            // The switch is kept so ReplaceActivity can change its LEDs later.
            SetFunctions(_switchGenericAssignerFunction = new SwitchGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, _legendFormats, this),
                         new NoGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            _mainMonitorSection.ConnectFile();
        }

        public void ReplaceActivity(bool v)
        {
            // The null arguments leave the other LED states as they are.
            _switchGenericAssignerFunction.SetLedStates(null, v ? offValue : onValue, null);
        }
    }
}
