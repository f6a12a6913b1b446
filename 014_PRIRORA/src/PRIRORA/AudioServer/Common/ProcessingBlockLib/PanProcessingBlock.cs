/*
 * Creates the processing block that owns a pan section. It passes the requested panner types and
 * the top and side speaker support from the options, then adds a reset function named PanReset.
 * When the section has a theta mode function, the excluding variant of the reset is used and is
 * given that function.
 */
namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    using GenericFunctionLib;


    using AudioUtils;

    using NetworkTypes;

    using Severity;

    public class PanProcessingBlock : ProcessingBlock
    {
        /// <summary>
        /// Shared trace source; the pan function classes log their hardware updates through it.
        /// </summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("PanBlock");

        private readonly PanSection panSection;

        public PanProcessingBlock(AssignerRegularity regularity, int regular, AutoSection autoSection,
            bool createXyPanner, bool createThetaPanner = false, bool createBalancePanner = false, bool createIndividualLegPanner = false)
            : base(regularity, regular, autoSection, LedColourType.NotSet, false, false)
        {
            // Argument order here differs from this constructor's own: the individual-leg flag
            // comes before the balance flag.
            panSection = new PanSection(regularity, regular, this, "", 0, null, null, createXyPanner, createThetaPanner, createIndividualLegPanner, createBalancePanner, true, Options.Options.SupportsTopSpeakers, true, Options.Options.SupportsSideSpeakers, false);

            var panThetaFunction = panSection.GetPanThetaModeFunction();
            if (panThetaFunction == null)
            {
                AddResetFunction("PanReset");
            }
            else
            {
                AddExcludingResetFunction("PanReset", new[] { panThetaFunction });
            }
        }

        public PanSection PanSection
        {
            get { return panSection; }
        }
    }
}
