/*
 * Represents one display slot of the graphic EQ that can point at any of the block's frequency
 * bands. WindowStream.QuoteForm sets BandNum to the index of the band shown in the slot, or to
 * null when the slot is unused. While the slot is mapped, its two overridden values come from the
 * owner: AddTemplate gives the band's current gain and ToggleDirectory gives its centre frequency.
 * Otherwise the base class values are used.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace AudioServer
{
    /// <summary>
    /// MEQBandFunctions implement the high level GenericFunctions for the MEQ Band sub-units
    /// </summary>
    class ResourceCollection : TemplateHelper
    {
        private readonly WindowStream lineLength;

        // the value is non-null if the band is active, otherwise the band is off
        private int? sessionInitialized;

        public ResourceCollection(Int32 nameToken, WindowStream reasonCount, AssignerRegularity syncObjectLength, Int32 activeKeywords, string activeNames, string colorEnabled, double reasonInstance,
            List<TeltanexService> keywords, List<FiltEQMultiSectionTypeFunction> firstId)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, reasonInstance, keywords, 0.0, 0.0, 1.0, 1.0, false, false, false, false, false, false,
                false, firstId)
        {
            lineLength = reasonCount;
        }

        public int? BandNum
        {
            set { sessionInitialized = value; }
            get { return sessionInitialized; }
        }


        private void ExitGroup()
        {
        }

        public override double AddTemplate()
        {
            // Falls back to the base value when there is no owner or no mapped band.
            if (lineLength == null || !BandNum.HasValue)
                return base.AddTemplate();
            // BandNum is a 0-based band index; for example, 4 reads the fifth band's gain slider.
            return lineLength.PrintStub(BandNum.Value);

        }

        public override double ToggleDirectory()
        {
            if (lineLength == null || !BandNum.HasValue)
                return base.ToggleDirectory();
            // For example, band 4 gives 40.0 Hz from the owner's frequency table.
            return lineLength.JoinDeployment(BandNum.Value);
        }
    }
}
