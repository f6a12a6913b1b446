/*
 * Boolean switch function that gates a DeploymentSite output on or off. The constructor registers
 * a switch assigner with a single "Out" legend, snapshot storage in the site's auto section and
 * link-to-master/slave grouping. UpdateHardware hands control back to the site's ReduceForm, which
 * reads this function's current value and forces gain to 0.0 when it is false.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    class ClientEditor : BoolGenericFunction
    {
        /// <summary>
        /// The starting value comes from activeNames; colorEnabled supplies both the auto section
        /// for storage and the block whose gain is refreshed.
        /// </summary>
        public ClientEditor(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            BoolValueEventArgs activeNames,
            DeploymentSite colorEnabled)
            : base(activeNames, false)
        {
            SetFunctions
            (
                new SwitchGenericAssignerFunction
                (
                    /* name */ nameToken
                    ,
                    /* regularity */ reasonCount
                    ,
                    /* regular */ syncObjectLength
                    ,
                    /* vectorIndex */ activeKeywords
                    ,
                    /* momentaryTokens */ outputLegends
                    ,
                    /* genericFunction */ this
                ),
                new SnapshotStorageGenericStorage(this, colorEnabled.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );

            outputBlock = colorEnabled;
        }

        /// <summary>
        /// One-element legend array passed as the switch's momentary tokens.
        /// </summary>
        private static readonly string[] outputLegends = new[] { "Out" };
        private readonly DeploymentSite outputBlock;

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            outputBlock.ReduceForm();
        }
    }

}
