using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// One stored input order preset of the input reorder block (BookmarkManager): one leg value per
    /// path leg, each starting at its own leg so an unchanged preset recalls the identity order. Made as
    /// the other copy's preset block (ContextStack.cs's FunctionScope: regularity CUSTOM1, by the enum
    /// mapping PerMadiCard, regular 0, functions "LegSelectPreset{preset}").
    /// </summary>
    internal class FileSettings : ProcessingBlock
    {
        private readonly NodeResolver[] legs;

        public FileSettings(int preset, AutoSection autoSection, LedColourType ledColour)
            : base(AssignerRegularity.PerMadiCard, 0, autoSection, ledColour)
        {
            legs = new NodeResolver[BookmarkManager.MaxLegs];
            for (int leg = 0; leg < legs.Length; leg++)
            {
                StoreFunction(legs[leg] = new NodeResolver("LegSelectPreset" + preset, Regularity, Regular, leg, leg));
            }
        }

        public NodeResolver[] SelectComponent => legs;
    }
}
