using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The format aware trim of one input of an input block: an enable switch and one trim per group of format
    /// components (front left/right, front centre, rear, LFE, top front, top rear). While enabled, the input's gain
    /// takes the trim of the group its block's format component falls in.
    /// </summary>
    internal class BuilderScope
    {
        private static readonly string[] enabledLegends = { "Fmt", "Format Trim" };

        private readonly InputProcessingBlock ownerProcessingBlock;
        private readonly ViewLayout enabled;
        private readonly IconInfo frontLeftRightTrim;
        private readonly IconInfo frontCentreTrim;
        private readonly IconInfo rearTrim;
        private readonly IconInfo lfeTrim;
        private readonly IconInfo topFrontTrim;
        private readonly IconInfo topRearTrim;

        public BuilderScope(string idSuffix, InputProcessingBlock ownerProcessingBlock, TextFileToken input)
        {
            this.ownerProcessingBlock = ownerProcessingBlock;
            AssignerRegularity regularity = ownerProcessingBlock.Regularity;
            int regular = ownerProcessingBlock.Regular;

            ownerProcessingBlock.StoreFunction(enabled = new ViewLayout("FormatAwareTrimEnabled" + idSuffix, regularity, regular, 0, enabledLegends, input));
            frontLeftRightTrim = CreateTrim("FrontLeftRightTrim" + idSuffix, regularity, regular, input);
            frontCentreTrim = CreateTrim("FrontCentreTrim" + idSuffix, regularity, regular, input);
            rearTrim = CreateTrim("RearTrim" + idSuffix, regularity, regular, input);
            lfeTrim = CreateTrim("LFETrim" + idSuffix, regularity, regular, input);
            topFrontTrim = CreateTrim("TopFrontTrim" + idSuffix, regularity, regular, input);
            topRearTrim = CreateTrim("TopRearTrim" + idSuffix, regularity, regular, input);
        }

        /// <summary>
        /// The enable switch and the trims.
        /// </summary>
        public IEnumerable<GenericFunction> InsertEmulator
        {
            get { return new GenericFunction[] { enabled, frontLeftRightTrim, frontCentreTrim, rearTrim, lfeTrim, topFrontTrim, topRearTrim }; }
        }

        /// <summary>
        /// The linear gain of the trim for the block's format component: 1 while disabled or without a component.
        /// </summary>
        public double FormatStream()
        {
            FormatComponent component = ownerProcessingBlock.FormatComponent;
            if (!enabled.CurrentBoolValue.BoolValue || component == null)
            {
                return 1;
            }
            return ProcessingBlockUtils.DBToGain(TrimFor(component).CurrentRealValue.RealValue);
        }

        private IconInfo TrimFor(FormatComponent component)
        {
            if (component.ComponentType == FormatComponentType.Sub)
            {
                return lfeTrim;
            }
            bool front = component.YPos < 0.5;
            if (component.ZPos > 0)
            {
                return front ? topFrontTrim : topRearTrim;
            }
            if (!front)
            {
                return rearTrim;
            }
            return component.XPos == 0 ? frontCentreTrim : frontLeftRightTrim;
        }

        private IconInfo CreateTrim(string name, AssignerRegularity regularity, int regular, TextFileToken input)
        {
            IconInfo trim = new IconInfo(name, regularity, regular, 0, new RealValueEventArgs(0), input,
                IconInfo.logInstanceAndreasonCount, IconInfo.propStoreSetAndreasonCount, IconInfo.previousFontAndreasonCount);
            ownerProcessingBlock.StoreFunction(trim);
            return trim;
        }
    }
}
