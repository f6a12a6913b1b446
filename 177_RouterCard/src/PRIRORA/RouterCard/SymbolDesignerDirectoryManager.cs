/*
 * Configures the shared device I/O builder for dynamic signals, with a partition value of 1 and
 * uint.MaxValue as the summing count. The bit count depends on the slot's IoStyle.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using System.Linq;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RouterCard
{
    /// <summary>
    ///   Builds DeviceIO from universal IO profile.
    ///   The collection represented be the same set objects irrespectively of ProductId and ProductSubsetId.
    /// </summary>
    sealed class SymbolDesignerDirectoryManager : SolutionFactoryDirectoryManager
    {
        public SymbolDesignerDirectoryManager(IEnvironment environment) : base(environment)
        {
        }

        public override Signals DisablePaneAndReplaceDomain
        {
            get { return Signals.Dynamic; }
        }

        public override ushort ListPartitionAndReplaceDomain
        {
            get { return 1; }
        }

        public override uint windowDisposedAndrootLog
        {
            get { return uint.MaxValue; }
        }

        /// <summary>
        /// Terminus slots get 6 bits and Interceptor slots get 5. Unknown throws
        /// InvalidOperationException and any other value throws ArgumentOutOfRangeException,
        /// matching the style checks in the base class's stream registration.
        /// </summary>
        protected override int LoadVectorAndReplaceDomain(IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.Unknown:
                    throw new InvalidOperationException();
                case IoStyle.Terminus:
                    return 6;
                case IoStyle.Interceptor:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
