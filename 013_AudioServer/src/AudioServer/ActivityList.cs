/*
 * Wraps an AssistantStream as a real-valued generic function bounded 0 to 10, wiring in a
 * delay-styled knob assigner, offset snapshot storage over the stream's AutoSection and
 * master/slave grouping. Hardware updates are handed straight to that stream.
 */
#region Using directives

using System.ComponentModel.Composition;

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using AudioServer.Common;
using PRIRORA.AudioEngineLib;
#endregion

namespace AudioServer
{
    internal class ActivityList : RealGenericFunction
    {
        /// <summary>
        /// These match the 0 and 10 literals passed to the base constructor, which does not read
        /// these constants.
        /// </summary>
        public const  double childContainer = 0;
        public const  double filterHandle = 10;
        private readonly AssistantStream rootUserData;
        /// <summary>
        /// A single static instance, initialised to 0, is passed to the base of every ActivityList.
        /// </summary>
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0);

        public ActivityList(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames
            )
            : base(windowCount, 0, 10)
        {
            // Must be assigned before SetFunctions, because the storage argument reads
            // rootUserData.AutoSection.
            rootUserData = activeNames;

            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsDelay,
                    StandardLegends.DelayLegends, this),                    
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }
        
        protected override void UpdateHardware()
        {
            rootUserData.CopyLine();
        }                
    }
}
