/*
 * Wraps a generic function whose value is an AppNetworkModeValueEventArgs holding a mode and a
 * connection index. The constructor hands ReduceDatabase a nested OutlineTable shown as an enum
 * with the value names "CMde" and "AppMode", plus stub and deployment parts bound to this
 * instance. OutlineTable.ListPartition builds its result only from the linked raw value and copies
 * its Mode and ConnectionIndex into a new object. CleanActivity reads the current value as that
 * type and writes through DisposeContext.
 */
using PRIRORA.NetworkTypes;


namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class DomainList:GenericFunction.IconDesigner
    {
        private class OutlineTable:GenericFunction.MethodStack
        {
            public OutlineTable(string name,AssignerRegularity regularity,int firstIndex,
                int secondIndex,DisplayAs displayAs,string[] valueNames,GenericFunction.IconDesigner owner
                ,DisplayUnits displayUnits=DisplayUnits.MillivoltsAsDbu):base(name,regularity,firstIndex,
                secondIndex,displayAs,valueNames,owner,displayUnits)
            {}

            /// <summary>
            /// The value and rawValue arguments are not used; a linked value of any other type, or
            /// null, throws ArgumentOutOfRangeException.
            /// </summary>
            public override ValueEventArgs ListPartition(ValueEventArgs value, ValueEventArgs rawValue, ValueEventArgs linkedRawVal, out bool skip)
            {
                skip = false; //no skip
                if (!(linkedRawVal is AppNetworkModeValueEventArgs))
                {
                    throw new System.ArgumentOutOfRangeException(
                        "linkedRawVal is not a AppNetworkModeValueEventArgs");
                }
                var realLinkedVal = (AppNetworkModeValueEventArgs) linkedRawVal;
                return new AppNetworkModeValueEventArgs()
                {
                    Mode = realLinkedVal.Mode,
                    ConnectionIndex = realLinkedVal.ConnectionIndex,
                };
            }
        }

        public DomainList(string name, AssignerRegularity regularity, int firstIndex,
            int secondIndex, ValueEventArgs initialValue)
            : base(initialValue)
        {
            ReduceDatabase(new OutlineTable(name, regularity, firstIndex,
                secondIndex, DisplayAs.Enum, new[] {"CMde", "AppMode"}, this), 
                new GenericFunction.StubStack(this), 
                new GenericFunction.DeploymentScope(this));
        }

        /// <summary>
        /// The getter returns null if CurrentValue is not an AppNetworkModeValueEventArgs.
        /// </summary>
        public AppNetworkModeValueEventArgs CleanActivity
        {
            get { return CurrentValue as AppNetworkModeValueEventArgs; }
            set { DisposeContext(value, false); }
        }

        protected override void UpdateHardware()
        {
        }
    }
}
