/*
 * Defines a real-valued control from 0 to 100 with a default of 100 that drives a phaser block's
 * mix. The constructor registers a linear knob assigner with FX-mix legends, offset-based snapshot
 * storage in the block's auto section, and offset-relative master/slave grouping. When the base
 * class invokes UpdateHardware, the current value is logged at verbose level and the block's
 * UpdateMix is called with no argument.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    internal class ConnectionResolver : RealGenericFunction
    {
        /// <summary>
        /// The int reasonCount goes to the assigner's regular slot and syncObjectLength to its
        /// regularity slot, the reverse of the assigner's parameter order.
        /// </summary>
        public ConnectionResolver(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, PRIRORA.AudioServer.PhaserClassicProcessingBlock activeNames)
            : base(defaultValue, /* lowLimit */ 0.0, /* highLimit */ 100.0, /* startLimit */ double.NaN, /* endLimit */ double.NaN)
        {
            // Held for UpdateHardware; because activeNames.AutoSection is read below, a null block
            // throws during construction.
            phaserBlock = activeNames;

            // Whole-number display resolution on a linear scale with no custom display bounds, so
            // the knob shows the full 0 to 100 range.
            SetFunctions
            (
                new KnobGenericAssignerFunction
                (
                    /* name */ nameToken
                    ,
                    /* regularity */ syncObjectLength
                    ,
                    /* regular */ reasonCount
                    ,
                    /* vectorIndex */ activeKeywords
                    ,
                    /* displayAs */ DisplayAs.DisplayAsIODeviceSettings
                    ,
                    /* legends */ StandardLegends.FxMixLegends
                    ,
                    /* genericFunction */ this
                    ,
                    /* bypassable */ false
                    ,
                    /* scaleType */ ScaleType.Linear
                    ,
                    /* customDisplayScaleMin */ double.NaN
                    ,
                    /* customDisplayScaleMax */ double.NaN
                    ,
                    /* displayResolution */ 1
                    ,
                    /* displayUnits */ DisplayUnits.DisplayUnitsUnknown
                    ,
                    /* behaviour */ KnobGenericAssignerFunction.LinkBehaviour.Auto
                    ,
                    /* steppedDisplay */ false
                ),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
            );
        }

        private PRIRORA.AudioServer.PhaserClassicProcessingBlock phaserBlock;

		/// <summary>
		/// A new instance starts at the high limit of 100.
		/// </summary>
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(/* value */ 100.0);

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Traces the value, then asks the block to apply its mix.
        /// </summary>
        protected override void UpdateHardware()
        {
            PRIRORA.AudioServer.PhaserClassicProcessingBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaserClassicMixFunction: Update Hardware called with value {0}", /* v0 */ CurrentRealValue);
            phaserBlock.UpdateMix();
        }
    }
}
