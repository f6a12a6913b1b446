/*
 * Drives one gain value across all DACs of a card: when the hardware is updated, a single
 * DacSettings carrying the current real gain is applied to each DAC in turn.
 */
using PRIRORA.RouterCard;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IOCard;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace LocalIO.GenericControl
{
    internal sealed class OptionsResolverMethodTree
        : MultiDacGainFunction
    {
        private readonly Card041 addressCollectionAndchildWrapper;

        public OptionsResolverMethodTree(Card041 outputCollection, int childWrapper)
            : base("DacGain", AssignerRegularity.Absolute, childWrapper, 0)
        {
            addressCollectionAndchildWrapper = outputCollection;
        }

        protected override void UpdateHardware()
        {
            // The same settings object is passed to every ApplySettings call; only Gain is set,
            // and other members keep whatever the DacSettings constructor gives them.
            var d = new DacSettings
            {
                Gain = CurrentRealValue.RealValue
            };
            // ReSharper disable once LoopCanBePartlyConvertedToQuery
            foreach (var x in addressCollectionAndchildWrapper.Dacs())
            {
                x.ApplySettings(d);
            }
        }
    }
}
