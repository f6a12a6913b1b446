/*
 * Logical device whose expected word is fixed at construction. RebuildDomain always returns that
 * value, and CleanMenuItem checks a configuration word against it and asks the base class to
 * rewrite it on a mismatch.
 */
#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace PRIRORA.IODevice.Memory
{

    /// <summary>
    /// Generic logical hardware device
    /// </summary>
    public sealed class DomainProviderRegistryTree : DialogManagerRegistryTree
    {
        #region Fields

        /// <summary>
        /// Default initialization
        /// </summary>
        private readonly UInt16 lockedValue;

        #endregion

        #region Initialization

        public DomainProviderRegistryTree(LineHelperRegistryTree device, UInt32 enableRegister, UInt16 defaultValue)
            : base(device, enableRegister)
        {
            lockedValue = defaultValue;
        }

        #endregion

        #region Implementation of DialogManagerRegistryTree

        public override ushort RebuildDomain
        {
            get { return lockedValue; }
        }

        /// <summary>
        /// Matching words do nothing. On a mismatch, EditLineAndTestStream returns false when the
        /// device is not memory-writable or has no writer, so such devices always log the
        /// unable-to-correct warning.
        /// </summary>
        protected override void CleanMenuItem(ushort configuration)
        {
            if (configuration != lockedValue)
            {
                if (!this.EditLineAndTestStream())
                {
                    Context.Trace.TraceEvent(TraceEventType.Warning, 0, "Unable to correct word at locked address {0}", TestContext);
                }
                else
                {
                    Context.Trace.TraceEvent(TraceEventType.Warning, 0, "Corrected word at locked address {0}", TestContext);
                }
            }
        }

        #endregion
    }
}
