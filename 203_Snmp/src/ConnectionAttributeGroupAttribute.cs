using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Boolean function for enabling the Snmp service.
    /// </summary>
    internal class ConnectionAttributeGroupAttribute : BoolGenericFunction
    {
        /// <summary>
        /// The service starts out disabled until a stored value replaces this default.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = new BoolValueEventArgs(false);
        private static readonly string[] Labels = new string[] { "Enbl", "Snmp Enabled" };

        public ConnectionAttributeGroupAttribute(string id, AssignerRegularity regularity, int firstIndex, int secondIndex)
            : base(DefaultValue, false)
        {
            // The switch function gives the user control, console storage keeps the value across
            // restarts, and no grouping applies.
            SetFunctions(new SwitchGenericAssignerFunction(id, regularity, firstIndex, secondIndex, Labels, this),
                            new ConsoleStorageGenericStorage(this),
                            new NoGenericGrouping(this));

            // Off a console the value is forced to false and the switch made invalid, so the
            // service stays off and cannot be turned on.
            if (!ProcessUtil.IsOnAConsole)
            {
                // We are in a modelling environment. Just set the backing store, don't apply it to hardware.
                // Disable assigner function - user cannot set this.
                SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Assigner);
                ((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(false);
            }
        }

        /// <summary>
        /// The value is only stored; there is no hardware to update.
        /// </summary>
        protected override void UpdateHardware() { }
    }
}
