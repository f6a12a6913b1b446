/*
 * Boolean switch for a path, where true selects stereo and false selects mono. When hardware is
 * updated, it asks the IAppliesPathFormat it was given to work out and apply the format.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Format = PRIRORA.AudioServer.Common.AudioUtils.Format;

namespace AudioServer.Common
{
	/// <summary>
	/// Convenience class that enables a path to switch between mono and stereo.
	/// </summary>
	internal class StereoSwitchGenericFunction : BoolGenericFunction
    {
        public StereoSwitchGenericFunction(string name, AssignerRegularity regularity, int regular, int index, BoolValueEventArgs initValue, IAppliesPathFormat formatApplier) 
            : base(initValue)
        {
            this.formatApplier = formatApplier;

            // The value is kept in file storage under the Formatting category and is not grouped
            // with other functions.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, StandardLegends.StereoLegends, this),
                new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Formatting), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
	        // During a storage load the change is tagged Load, otherwise SetFormat, so the applier
	        // receives where the change came from.
	        formatApplier.ApplyLatestFormat(GenericStorage.Loading ? FormatChangeType.Load : FormatChangeType.SetFormat);
        }

        private readonly IAppliesPathFormat formatApplier;
    }
}
