/*
 * A read-only display of a list of mix passes; input is marked invalid and ignored. SendMixPasses
 * turns each pass into a uid, name and date entry and sends the whole list at once. The default is
 * an empty list value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation.AssignerFunctions
{
    public class ReadonlyMixPassListAssignerFunction : DisableableAssignerFunction
    {
        private static readonly MixPassListValueEventArgs DefaultValue = new MixPassListValueEventArgs();

        public ReadonlyMixPassListAssignerFunction(string name, AssignerRegularity regularity, int regular,
                                                   int index, string[] legends)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsMixPassList, DefaultValue, InputValidity.InputInvalid, OutputValidity.OutputValid)
        {
            AddLegends(legends);
        }

        protected override void Input(ValueEventArgs e) { }
        /// <summary>
        /// Entries keep the order in which the sequence is enumerated, and an empty sequence sends
        /// an empty list. A null sequence or a null element throws a NullReferenceException before
        /// anything is sent.
        /// </summary>
        internal void SendMixPasses(System.Collections.Generic.IEnumerable<global::AudioServer.MixPass> mixPasses)
        {
            var entries = new System.Collections.Generic.List<MixPassIdNameAndDateValueEventArgs>();
            foreach (global::AudioServer.MixPass mixPass in mixPasses)
            {
                entries.Add(new MixPassIdNameAndDateValueEventArgs(mixPass.Uid, mixPass.MixPassName, mixPass.CreationDateTime));
            }
            SendToDisplays(new MixPassListValueEventArgs(entries));
        }
    }
}
