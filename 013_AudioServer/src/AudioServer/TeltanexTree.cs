/*
 * Defines a real-valued mod-rate control from 0.01 to 10 with a default of 0.15, tied to a phaser
 * block. The constructor registers a knob assigner with mod-rate legends on a logarithmic scale,
 * plain snapshot storage in the block's auto section, and link-to-master/slave grouping instead of
 * offset or factor variants. When the base class invokes UpdateHardware, the current value is
 * traced and the block's UpdateModRate is called with no argument.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    internal class TeltanexTree : RealGenericFunction
    {
        /// <summary>
        /// The int reasonCount goes to the assigner's regular slot and syncObjectLength to its
        /// regularity slot, reversed relative to the assigner's parameters.
        /// </summary>
        public TeltanexTree(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, PRIRORA.AudioServer.PhaserClassicProcessingBlock activeNames)
            : base(defaultValue, /* lowLimit */ 0.01, /* highLimit */ 10.0, /* startLimit */ double.NaN, /* endLimit */ double.NaN)
        {
            // Held for UpdateHardware; a null block throws when its AutoSection is read below.
            phaserBlock = activeNames;

            // Displayed as a frequency with whole-number resolution and no custom display bounds,
            // over a range covering three decades.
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
                    /* displayAs */ DisplayAs.DisplayAsFreq
                    ,
                    /* legends */ StandardLegends.ModRateLegends
                    ,
                    /* genericFunction */ this
                    ,
                    /* bypassable */ false
                    ,
                    /* scaleType */ ScaleType.Logarithmic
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
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        private readonly PRIRORA.AudioServer.PhaserClassicProcessingBlock phaserBlock;

		/// <summary>
		/// Default of 0.15 lies near the low end of the 0.01 to 10 range.
		/// </summary>
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(/* value */ 0.15);

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Traces the value, then asks the block to apply its mod rate.
        /// </summary>
        protected override void UpdateHardware()
        {
            PRIRORA.AudioServer.PhaserClassicProcessingBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaserClassicModRateFunction: Update Hardware called with value {0}", /* v0 */ CurrentRealValue);
            phaserBlock.UpdateModRate();
        }
    }
}
