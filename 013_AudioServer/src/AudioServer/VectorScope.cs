using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Settings derived from this type must have a route function (of the same type) that adds filters
    ///   They also will then to rebuild the network, often clearing all current connections and recreating the destinations that need them
    /// </summary>
    /// <typeparam name="EnumType">Enum type used for the value of this setting</typeparam>
    internal class VectorScope<EnumType>: EnumGenericFunction<EnumType>, NodeManager where EnumType: struct
    {
        protected readonly ServerService parentFilter;
        /// <summary>
        /// The value is kept in snapshots of the parent server, and changes are passed on through
        /// lineCollection.
        /// </summary>
        public VectorScope(string name, AssignerRegularity regularity, int generatorCache, int displayUri, string[] serialDataInstance, ServerService parentServer, 
            EnumValueEventArgs<EnumType> currentNode, IEnumerable<EnumType> variableToken = null ): base(currentNode, variableToken)
        {
            parentFilter = parentServer;
            SetFunctions (new EnumGenericAssignerFunction<EnumType>(name, regularity, generatorCache, displayUri, serialDataInstance, this), new SnapshotStorageGenericStorage(this, parentServer.CloneForm), new NoGenericGrouping(this));
        }
        public event EventHandler lineCollection;
        private void OnValueSet()
        {
            EventHandler handler = lineCollection;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        public EnumType EditMemoryAndJoinDirectory {
            get {
                return CurrentEnumValue.EnumValue;
            }
        }
        /// <summary>
        /// A network rebuild asked for from outside always raises the event, whatever ViewControl
        /// says.
        /// </summary>
        void NodeManager.RebuildNetworkAndJoinDirectory()
        {
            OnValueSet();
        }

        protected override void UpdateHardware()
        {
            // A change of value reaches listeners only while the parent's ViewControl is true.
            if (parentFilter.ViewControl)
                OnValueSet();
        }
    }
}
