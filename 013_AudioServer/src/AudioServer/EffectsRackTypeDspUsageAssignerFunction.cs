/*
 * Builds a per-rack-type snapshot of DSP usage and sends it to displays, acting as an output-only
 * assigner function. UpdateDspUsage walks each rack returned by effectsRackSource.CopyStub() and
 * derives that rack type's counts, three limits and usage figures. The results go into a
 * dictionary keyed by EffectsRackType, and the whole dictionary is sent as one
 * EffectsRackTypeDspUsageValueEventArgs. The constructor sends the first snapshot; any later
 * refresh needs a call to the public UpdateDspUsage.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class EffectsRackTypeDspUsageAssignerFunction : AssignerFunction
    {
        private readonly ServerAttribute effectsRackSource;
        public EffectsRackTypeDspUsageAssignerFunction(string name,
                                   AssignerRegularity regularity,
                                   int index,
                                   int subIndex,
                                   ServerAttribute effectsRackSource)
            : base(name, regularity, index, subIndex,
                   DisplayAs.Character16, null, InputValidity.Invalid,
                   OutputValidity.Connected, DisplayUnits.Boolean, LedColourType.Off, true)
        {
            // Must be assigned before UpdateDspUsage runs below, because that method reads it.
            this.effectsRackSource = effectsRackSource;

            // Sends an initial snapshot so displays have a value as soon as the function exists.
            this.UpdateDspUsage();
        }

        /// <summary>
        /// The base call registers input as invalid, so any value arriving here is only logged as
        /// an error and otherwise ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            ServerAttribute.managerCollection.TraceEvent(TraceEventType.Error, 0,
                                                         "EffectsRackTypeDspUsageAssignerFunction.Input " +
                                                         "called, but doesn't expect input.");
        }

        public void UpdateDspUsage()
        {
            Dictionary<EffectsRackType, EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData>
                usageByType =
                    new Dictionary<EffectsRackType, EffectsRackTypeDspUsageValueEventArgs.
                        TypeDspUsageData>();

            foreach (ReferenceProvider rack in this.effectsRackSource.CopyStub())
            {
                EffectsRackType rackType = rack.RegisterAssistant;
                double costPerInstance = LineService.SaveStream(rackType);
                int usedCount = rack.IncreaseProject();
                // The total adds the SortPackage count to the used count; for example, 3 plus 2
                // used gives 5.
                int totalCount = rack.SortPackage() + usedCount;
                int extraCount = rack.UncheckSelection();

                int firstLimit = ServerAttribute.ConnectFile(rackType);
                int secondLimit = ServerAttribute.DetachPlugin(rackType);
                int thirdLimit = ServerAttribute.CleanDockingPane(rackType);

                // Both figures scale the per-instance cost by an instance count before
                // LineService.ChangeMemory; with a cost of 1.5, 5 total and 2 used, the inputs are
                // 7.5 and 3.0.
                double totalUsage = LineService.ChangeMemory(totalCount * costPerInstance);
                double usedUsage = LineService.ChangeMemory(usedCount * costPerInstance);

                int instancesPerUnit = ServerAttribute.PrintBitmap(rackType);

                // Integer division truncates, so 7 instances at 4 per unit count as 1 unit.
                int unitCount = totalCount / instancesPerUnit;

                EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData usageData
                    = new EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData(
                        totalUsage, usedUsage, unitCount, totalCount, usedCount, extraCount,
                        firstLimit, secondLimit, thirdLimit);

                // Dictionary.Add throws if two racks report the same type, so each type must
                // appear only once in the source.
                usageByType.Add(rackType, usageData);
            }

            // All types go out together in one event after the loop, not one event per rack.
            this.SendToDisplays(new
                EffectsRackTypeDspUsageValueEventArgs(usageByType));
        }

    }
}
