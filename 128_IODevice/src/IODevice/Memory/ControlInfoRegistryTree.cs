using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice.Memory
{
    public sealed class ControlInfoRegistryTree : AspectLayoutRegistryTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlInfoRegistryTree"/> class
        /// </summary>
        /// <param name="parent">The memory class</param>
        /// <param name="value">The registry value</param>
        /// <param name="nameValue">Which part of the value this object represents</param>
        /// <param name="generalOrder">Determines if output bits are generated in the general order</param>
        /// <param name="reverseBitOrder">Determines if bits should be reversed in the output</param>
        [SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Local")]
        [SuppressMessage("ReSharper", "ParameterHidesMemberInSuperType")]
        public ControlInfoRegistryTree(BuilderContextRegistryTree.LineHelperRegistryTree parent,
            uint value,
            string nameValue,
            bool generalOrder,
            bool reverseBitOrder = false)
            : base(
                parent,
                value, 1, nameValue)
        {
            // Child bits
            // Reverse bit order if needed
            var childBits = reverseBitOrder ? CreateReversedBits() : CreateBits(generalOrder);

            // Child bits must be built before SaveContext, which runs last in the constructor.
            SaveToolboxAndTestStream(childBits);
            SaveContext();
        }

        /// <summary>
        /// Generates child bits normally
        /// </summary>
        private IEnumerable<LineSiteRegistryTree> CreateBits(bool generalOrder)
        {
            // The generator carries generalOrder into the Select lambda; ToArray builds every bit
            // now, not lazily.
            var ds = new BitGenerator {generalOrder = generalOrder, owner = this};
            return BatchBuildSelectionAndTestStream.Select(ds.CreateBit).ToArray();
        }

        /// <summary>
        /// Generates child bits reversing bit order
        /// </summary>
        private IEnumerable<LineSiteRegistryTree> CreateReversedBits()
        {
            // Reversed order takes priority: when reverseBitOrder is true, generalOrder is
            // ignored.
            return BatchBuildSelectionAndTestStream.Select(CreateReversedBit).ToArray();
        }

        private WindowScopeRegistryTree CreateReversedBit(int bitIndex)
        {
            return new WindowScopeRegistryTree(this, (ushort) bitIndex, JoinDialogAndTestStream);
        }

        /// <summary>
        /// Implements lazy bit generation
        /// </summary>
        private sealed class BitGenerator
        {
            /// <summary>
            /// The output
            /// </summary>
            public ControlInfoRegistryTree owner;

            /// <summary>
            /// Determines if we need to generate output bits in the general order
            /// </summary>
            public bool generalOrder;

            public MenuEventArgsRegistryTree CreateBit(int bitIndex)
            {
                return new MenuEventArgsRegistryTree(owner, (ushort) bitIndex, owner.JoinDialogAndTestStream, generalOrder);
            }
        }
    }
}
