/*
 * Exposes the high-sensitivity bit of a gain word as an inverted Boolean parameter. The
 * constructor keeps the owning word and passes the constant false to JoinCommand. Writes convert
 * the value and call the owner's CopyControlAndTestStream while holding the lock object the owner
 * publishes as SortEmulator, the same lock the owner takes when handling words from memory. Reads
 * go through OpenViewAndTestStream. Disposal drops the owner reference, after which reads and
 * writes return false.
 */
#pragma warning disable CS0169 // The field is never used
#pragma warning disable CS1574 // XML comment has cref attribute that could not be resolved
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.Busses.WriteOnly;
using PRIRORA.NetworkTypes.IODevice.Converters;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Utils;

namespace PRIRORA.IOCard
{
    internal sealed class PackageInvokerRegistryTree : ComponentServiceRegistryTree
    {
        public const Boolean uriIDAndcancelInitialized = false;
        private SymbolOptionsRegistryTree versionInitializedAndcancelInitialized;
        internal PackageInvokerRegistryTree(SymbolOptionsRegistryTree urlList) : base(urlList)
        {
            versionInitializedAndcancelInitialized = urlList;
            this.JoinCommand(uriIDAndcancelInitialized);
        }
        public override String Name
        {
            get { return ActivatorQueueRegistryTree.HighSensitivity.ToString(); }
        }
        protected override Boolean SetValueInHost(Boolean value)
        {
            Object unConvertedNativeValue = default(Object);
            var parent = versionInitializedAndcancelInitialized;
            // The owner field is cleared by Dispose, so writes after disposal fail here before
            // touching memory.
            if (parent == null) return false;
            UInt16 nativeValue;
            // With the inverted mapping, true becomes 0 and false becomes 1. The owner clears bit
            // 0x4000 for 0 and sets it for any nonzero value.
            if (!ConvertFormattedValueToNativeValue(value, out nativeValue)) return false;
            Boolean lockTaken = false;
            try
            {
                // The lock object is stored and entered in one expression, so the finally block
                // exits the exact object entered, and only when lockTaken shows Enter succeeded.
                Monitor.Enter(unConvertedNativeValue = parent.SortEmulator, ref lockTaken);
                if (!parent.CopyControlAndTestStream(nativeValue))
                {
                    // A rejected write is traced as a warning and reported as false, and the
                    // finally block still releases the lock.
                    filterHandle.TraceEvent(TraceEventType.Warning, 0, "{0} SetValueInHardware({1}): FAILED to set memory to {1}", this, value); 
                    return false;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(unConvertedNativeValue);
                }
            }
            return true;
        }
        public override void BuildNetParameter()
        {
            ListResourceAndTestStream = new PRIRORA.SolraLor.Parameters.BoolParameter(Name, this);
        }
        public override Boolean GetCurrentNativeValue(out UInt16 nativeValue)
        {
            // The out value starts at zero, so callers see 0 when the owner is gone or the read
            // fails.
            nativeValue = 0;
            var
            parent = versionInitializedAndcancelInitialized;
            // The owner returns only bit 0x4000 of the word, so the native value is 0 (reads as
            // true) or 0x4000 (reads as false).
            return (parent != null) && parent.OpenViewAndTestStream(out nativeValue);
        }
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    versionInitializedAndcancelInitialized = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        public override String ToString()
        {
            return string.Format("{0}.HighSensitivityParameter[{1}]", versionInitializedAndcancelInitialized,
                FormattedValue);
        }
    }
}
