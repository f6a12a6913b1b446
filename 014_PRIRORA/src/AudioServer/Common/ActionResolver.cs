/*
 * Drives a stereo on/off switch whose changes go to a format target rather than straight to
 * hardware. The constructor wires three functions: a switch assigner with the stereo legends,
 * memento file storage in the Gain category, and no grouping. Whenever the base class asks for a
 * hardware update, the target re-applies its latest format.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer.Common {
    /// <summary>
    /// This implementation of <see cref="BoolGenericFunction"/> is designed for use with the Stereo function
    /// in the input and output panners.
    /// </summary>
    internal class ActionResolver : BoolGenericFunction {
        /// <summary>
        /// Receives the format re-application on every hardware update; no other member in this
        /// class uses it.
        /// </summary>
        private readonly IAppliesPathFormat formatTarget;

        public ActionResolver(string name, AssignerRegularity regularity, int index, int subIndex,
                                 BoolValueEventArgs defaultValue, IAppliesPathFormat formatTarget)
            : base(defaultValue, false) {
            this.formatTarget = formatTarget;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex,
                                                            StandardLegends.StereoLegends, this),
                          new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Gain, delayedLinkingWhenLoaded: false),
                          new NoGenericGrouping(this));
        }

        protected override void UpdateHardware() {
            // While storage is loading, the change is tagged LoadingProjectFile; at any other time
            // it is tagged Undefined.
            formatTarget.ApplyLatestFormat(
                GenericStorage.Loading ? FormatChangeType.LoadingProjectFile : FormatChangeType.Undefined);
        }
    }
}
