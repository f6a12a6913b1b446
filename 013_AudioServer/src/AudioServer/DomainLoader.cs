/*
 * Defines a real-valued frequency control from 500 to 5000 with a default of 2000, tied to a
 * phaser block. The constructor registers a knob assigner with frequency legends on a logarithmic
 * scale, plus factor-based snapshot storage and master/slave grouping rather than the offset-based
 * variants used by the linear controls. When the base class invokes UpdateHardware, the value is
 * traced and the block's UpdateFrequency is called.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    internal class DomainLoader : RealGenericFunction
    {
        /// <summary>
        /// The int reasonCount goes to the assigner's regular slot and syncObjectLength to its
        /// regularity slot, reversed relative to the assigner's parameters.
        /// </summary>
        public DomainLoader(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, PRIRORA.AudioServer.PhaserClassicProcessingBlock activeNames)
            : base(defaultValue, /* lowLimit */ 500.0, /* highLimit */ 5000.0, /* startLimit */ double.NaN, /* endLimit */ double.NaN)
        {
            // Held for UpdateHardware; a null block throws when its AutoSection is read below.
            phaserBlock = activeNames;

            // Unlike the linear phaser knobs, this one shows frequency with a display resolution
            // of 0.4 and no custom display bounds.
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
                    /* legends */ StandardLegends.FreqLegends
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
                    /* displayResolution */ 0.4
                    ,
                    /* displayUnits */ DisplayUnits.DisplayUnitsUnknown
                    ,
                    /* behaviour */ KnobGenericAssignerFunction.LinkBehaviour.Auto
                    ,
                    /* steppedDisplay */ false
                ),
                new FactorRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this)
            );
        }

        private PRIRORA.AudioServer.PhaserClassicProcessingBlock phaserBlock;

		/// <summary>
		/// Default 2000 lies inside the 500 to 5000 limits.
		/// </summary>
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(/* value */ 2000.0);

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Traces the value, then asks the block to apply its frequency.
        /// </summary>
        protected override void UpdateHardware()
        {
            PRIRORA.AudioServer.PhaserClassicProcessingBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaserClassicFrequencyFunction: Update Hardware called with value {0}", /* v0 */ CurrentRealValue);
            phaserBlock.UpdateFrequency();
        }
    }
}
