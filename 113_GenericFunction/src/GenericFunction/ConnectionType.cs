/*
 * Base for designers whose values are BoolValueEventArgs, giving typed read access to the values
 * that IconDesigner holds.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class ConnectionType : IconDesigner
    {
        protected ConnectionType(BoolValueEventArgs initialValue)
            : base(initialValue)
        {
        }

        #region Class Properties
        public BoolValueEventArgs ChangeIcon
        {
            get { return (BoolValueEventArgs) CurrentValue; }
        }

        public bool ConnectConnection
        {
            // Reads the ungrouped value set by CopyCommand or QuotePage, which can differ from
            // CurrentValue.
            get { return ((BoolValueEventArgs) CurrentUngroupedValue).BoolValue; }
        }
        #endregion
    }
}
