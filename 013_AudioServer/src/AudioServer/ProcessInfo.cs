/*
 * Defines a real-valued feedback control from -90 to 90 with a default of -70, tied to a phaser
 * block. The constructor registers a linear knob assigner with feedback legends, offset-based
 * snapshot storage in the block's auto section, and offset-relative master/slave grouping. When
 * the base class invokes UpdateHardware, the current value is traced at verbose level and the
 * block's UpdateFeedback is called with no argument.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    internal class ProcessInfo : RealGenericFunction
    {
        /// <summary>
        /// The int reasonCount goes to the assigner's regular slot and syncObjectLength to its
        /// regularity slot, the reverse of the assigner's order.
        /// </summary>
        public ProcessInfo(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, PRIRORA.AudioServer.PhaserClassicProcessingBlock activeNames)
            : base(defaultValue, /* lowLimit */ -90.0, /* highLimit */ 90.0, /* startLimit */ double.NaN, /* endLimit */ double.NaN)
        {
            // Held for UpdateHardware; a null block throws during construction because its
            // AutoSection is read below.
            phaserBlock = activeNames;

            // The range spans zero, so values can be negative; display resolution is one unit on a
            // linear scale.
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
                    /* legends */ StandardLegends.FeedbackLegends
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
		/// Default of -70 sits 20 above the -90 low limit.
		/// </summary>
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(/* value */ -70.0);

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Traces the value, then asks the block to apply its feedback.
        /// </summary>
        protected override void UpdateHardware()
        {
            PRIRORA.AudioServer.PhaserClassicProcessingBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaserClassicFeedbackFunction: Update Hardware called with value {0}", /* v0 */ CurrentRealValue);
            phaserBlock.UpdateFeedback();
        }
    }
}
