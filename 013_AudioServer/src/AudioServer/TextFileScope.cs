/*
 * Defines a speaker-pair width selector for a DeploymentContext owner: an enum parameter over
 * AmbisonicsDecoderSpeakerPairWidth, shown through DisplayAs.Enum_3rdChar. Its front or rear
 * legends are chosen by isRear. It keeps its value per snapshot through the owner's AutoSection
 * and uses link-to-master grouping. On each change it calls SearchRegistry with isRear, so the
 * owner can tell the front and rear instances apart.
 */
using PRIRORA.Assigner;
using PRIRORA.AssignerLib.GenericFunctionModels;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using ScaleType = PRIRORA.NetworkTypes.ScaleType;

namespace AudioServer
{
    class TextFileScope : EnumGenericFunction<AmbisonicsDecoderSpeakerPairWidth>
    {
        private static readonly string[] frontUri = { "FrWd", "Fr Width", "Front Width"};
        private static readonly string[] rearUri = { "ReWd", "Re Width", "Rear Width" };

        /// <summary>
        /// The default is the enum member with value 0. The field is public and static, so every
        /// instance and any outside reader share this one object.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsDecoderSpeakerPairWidth> optionsToken = new EnumValueEventArgs<AmbisonicsDecoderSpeakerPairWidth>(0);

        public TextFileScope(string id, AssignerRegularity regularity, int regular, int resetId, DeploymentContext appProcBlk, bool isRear)
            : base(optionsToken)
        {
            this.appProcBlk = appProcBlk;
            this.isRear = isRear;
            
            SetFunctions(
                // assigner function
                new EnumGenericAssignerFunction<AmbisonicsDecoderSpeakerPairWidth>(id, regularity, regular, resetId,
                    isRear ? rearUri : frontUri, this, DisplayAs.Enum_3rdChar),
                // storage
                new SnapshotStorageGenericStorage(this, appProcBlk.AutoSection),
                // linkToMasteringSlave
                new LinkToMasterSlaveGenericGrouping(this)
                );

        }

        readonly DeploymentContext appProcBlk;
        readonly bool isRear;

        // Called whenever this function changes
        protected override void UpdateHardware()
        {
            appProcBlk.SearchRegistry(isRear);
        }

    }
}
