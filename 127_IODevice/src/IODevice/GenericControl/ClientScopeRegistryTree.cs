/*
 * Wraps a single Clear Attention action in a function collection whose id is built from a name,
 * regularity, index and sub-index. After the base hardware update runs, the action checks
 * NavigateLine, and if it holds true the action processes a False value.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class ClientScopeRegistryTree : FunctionCollectionRegistryTree
    {

        public ClientScopeRegistryTree(string name, AssignerRegularity regularity, int index, int subIndex)
            : this(new FunctionId(name, regularity, index, subIndex))
        {
        }

        public ClientScopeRegistryTree(FunctionId id) :
            base(new ClearAttentionFunction(id))
        {
        }

        [ServerLayoutRegistryTree("None")]
        [NetworkSetRegistryTree("MasterSetsSlaves")]
        sealed class ClearAttentionFunction : ActionQueueRegistryTree
        {
            /// <summary>
            /// The display names run from the shortest abbreviation to the full label.
            /// </summary>
            static readonly string[] names = new[]
                                                         {
                                                             "ClAt", "Clear", "Clear Att", "Clear Attention"
                                                         };

            public ClearAttentionFunction(FunctionId id) : base(id, names)
            {
            }

            protected override void UpdateHardware()
            {
                base.UpdateHardware();

                // A value that is already false leads to no further processing here.
                if (NavigateLine.BoolValue)
                    ProcessForm(BoolValueEventArgs.False);
            }
        }
    }
}
