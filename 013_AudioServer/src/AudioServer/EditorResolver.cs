/*
 * Defines an enum-valued generic function over PhaseScopeLeqIntegration, defaulting to
 * LeqIntegration100ms, that registers an enum assigner with its own three labels, a snapshot
 * storage and a master-slave link grouping. On each hardware update it traces the current enum
 * value at verbose level and calls AddAddin on the stored ImageTable, which also supplies the
 * AutoSection for the storage.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class EditorResolver : EnumGenericFunction<PhaseScopeLeqIntegration>
    {
        // Constants
        private static readonly string[] childSession = { "Int", "Integration", "Integration Time" };

        /// <summary>
        /// Created once and shared by every instance as the default handed to the base constructor.
        /// </summary>
        private static readonly EnumValueEventArgs<PhaseScopeLeqIntegration> parentUserData = new EnumValueEventArgs<PhaseScopeLeqIntegration>(PhaseScopeLeqIntegration.LeqIntegration100ms);

        // Fields
        private readonly ImageTable captionDisposed;

        // Constructors
        public EditorResolver(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ImageTable nodeLength) : base(parentUserData, null, false)
        {
            captionDisposed = nodeLength;

            SetFunctions(
                      new EnumGenericAssignerFunction<PhaseScopeLeqIntegration>(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this, DisplayAs.NumericInteger1),
                      new SnapshotStorageGenericStorage(this, captionDisposed.AutoSection),
                      new LinkToMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        private void QuoteStream() { }

        protected override void UpdateHardware()
        {
            ((TraceSource)ImageTable.queryHeader).TraceEvent(TraceEventType.Verbose, 0, "PhaseScopeLeqIntegrationFunction: Update Hardware called with value {0}", CurrentEnumValue);
            captionDisposed.AddAddin();
        }
    }
}
