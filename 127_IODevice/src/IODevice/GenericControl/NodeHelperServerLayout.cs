/*
 * Wraps a clear-attention function in ProcessDesignerServerLayout. The two constructors differ
 * only in whether the FunctionId is built here from its parts or passed in ready-made.
 */
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;

namespace PRIRORA.IODevice.GenericControl {
    /// <summary>
    /// Assigner function that clears attention.
    /// </summary>
    public sealed class NodeHelperServerLayout : ProcessDesignerServerLayout {
        public NodeHelperServerLayout(string name,
            AssignerRegularity regularity, int index, int subIndex)
            : this(new FunctionId(name, regularity, index, subIndex)) {
        }

        public NodeHelperServerLayout(FunctionId id)
            : base(new ClearAttentionFunction(id)) {
        }

        /// <summary>
        /// Clears attention when its value is set.
        /// </summary>
        [MenuList("None")]
        [EditorProvider("MasterSetsSlaves")]
        private sealed class ClearAttentionFunction : AddinFactoryServerLayout {
            public ClearAttentionFunction(FunctionId id)
                : base(id, Labels, AutoSection.Established, false) {
            }

            /// <summary>
            /// Four labels of increasing length, handed to the base in this order.
            /// </summary>
            private static readonly string[] Labels = {
                "ClAt", "Clear", "Clear Att", "Clear Attention"
            };

            protected override void UpdateHardware() {
                base.UpdateHardware();
                // When the value reads true after the base update, BoolValueEventArgs.False is
                // passed to DisposeContext, so a true value is answered with False.
                if (ChangeIcon.BoolValue) {
                    DisposeContext(BoolValueEventArgs.False, false);
                }
            }
        }
    }
}
