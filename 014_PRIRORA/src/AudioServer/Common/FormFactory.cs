/*
 * A boolean switch with stereo legends sends each applied value to a path-format applier instead
 * of writing hardware. Its value is kept in memento file storage in the GlobalNonSnapshot
 * category, and it is never grouped.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using FormatChangeType = PRIRORA.AudioServer.Common.AudioUtils.FormatChangeType;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class FormFactory : BoolGenericFunction
    {
        private readonly IAppliesPathFormat pathFormatApplier;

        /// <summary>
        /// The applier is kept so UpdateHardware can hand each change to it.
        /// </summary>
        public FormFactory(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, BoolValueEventArgs initValue, IAppliesPathFormat pathFormatApplier)
            : base(initValue, false)
        {
            this.pathFormatApplier = pathFormatApplier;

            this.SetFunctions(new SwitchGenericAssignerFunction(name, regularity, primaryIndex, secondaryIndex, StereoLegends, this), new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.GlobalNonSnapshot, false), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The change is tagged Load while the storage is loading and Recall in every other
            // case, so the applier can tell a file load apart from other updates.
            this.pathFormatApplier.ApplyLatestFormat(this.GenericStorage.Loading ? FormatChangeType.Load : FormatChangeType.Recall);
        }
    }
}
