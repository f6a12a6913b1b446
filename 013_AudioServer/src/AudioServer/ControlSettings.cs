/*
 * Holds the colour setting for one path, choosing a default from the regularity and driving both a
 * colour function and an LED function from it. The constructor builds the two functions with that
 * default and then calls OrderFile once, so the LED page and any matching filter block show the
 * starting colour. Later calls to OrderFile repeat the same push from the current colour.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class ControlSettings : ProcessingBlock
    {
        private readonly DriveSite colourFunction;
        private readonly TemplateLayout colourLedFunction;
        private readonly Path path;
        public static readonly SeverityTraceSource activeSession = new SeverityTraceSource("ColourProcessingBlock");

        public ControlSettings(AssignerRegularity regularity, int regular, Path path, AutoSection autoSection)
            : base(regularity, regular, autoSection, LedColourType.Off, false, false)
        {
            this.path = path;
            // A slave regularity takes its default from its master, so a slave and its master
            // start with the same colour.
            var master = AssignerRegularityHelper.IsSlaveRegularity(regularity) ? AssignerRegularityHelper.GetMasterRegularity(regularity) : regularity;
            LedColourType default_colour;
            if (master == AssignerRegularity.Element12 || master == AssignerRegularity.Element20)
            {
                default_colour = LedColourType.MixColour;
            }
            else
            {
                // Any other master that is not in the table falls back to Off.
                default_colour = DictionaryHelperFunctions.TryGetValueOrDefault(ColourConstants.MasterRegularityDefaultColours, master, LedColourType.Off);
            }

            StoreFunction(colourFunction = new DriveSite("PathColour", regularity, regular, 0, default_colour, this));
            StoreAssignerFunction(colourLedFunction = new TemplateLayout("PathColourLed", regularity, regular, 0, default_colour));

            OrderFile();
        }

        public void OrderFile()
        {
            var colour = colourFunction.CurrentEnumValue.EnumValue;
            colourLedFunction.SelectPage(colour);

            // Each `as` yields null when a block is missing or is not an ActivityScope, so the
            // search falls through in this order; if all three fail, fx_f1 is null and no filter
            // is updated.
            var fx_f1 = path.GetProcessingBlock(Path.ProcessingBlockType.DspFilter1) as ActivityScope ??
                        path.GetProcessingBlock(Path.ProcessingBlockType.DspFilter3v2Mix) as ActivityScope ??
                        path.GetProcessingBlock(Path.ProcessingBlockType.DynamicFilter) as ActivityScope;
            fx_f1?.PrintDevice(colour);
        }
    }
}
