/*
 * Enum choice of the solo bus a path feeds; each hardware update passes the selected bus to every
 * LineLoader block on the path.
 */
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class EmulatorOptions : DeploymentDesigner<SoloBusToFeed>
    {
        /// <summary>
        /// Default choices built once from the options: the four solo buses when solo busses and
        /// channels exist, then AFL, PFL and the two send AFL buses when AFL/PFL paths exist, so
        /// the list is empty if neither option is set.
        /// </summary>
        public static readonly SoloBusToFeed[] filterAndcurrentKeywords = Enumerable.ToArray(Enumerable.Concat(Enumerable.Empty<SoloBusToFeed>(), !Options.Options.HasSoloBussesAndChans ? Enumerable.Empty<SoloBusToFeed>() : new[] { SoloBusToFeed.SoloBus1, SoloBusToFeed.SoloBus2, SoloBusToFeed.SoloBus3, SoloBusToFeed.SoloBus4 }).Concat(!Options.Options.HasAflPflBusPaths ? Enumerable.Empty<SoloBusToFeed>() : new[] { SoloBusToFeed.AflBus, SoloBusToFeed.PflBus, SoloBusToFeed.Send1Afl, SoloBusToFeed.Send2Afl }));
        /// <summary>
        /// Preferred default: the AFL bus when AFL/PFL paths exist, else solo bus 1.
        /// </summary>
        public static readonly SoloBusToFeed keywordsCollectionAndcurrentKeywords = Options.Options.HasAflPflBusPaths ? SoloBusToFeed.AflBus : SoloBusToFeed.SoloBus1;
        private readonly PRIRORA.AudioServer.PathLib.Path path;

        public EmulatorOptions(string name, AssignerRegularity regularity, int regular, int index,
            PRIRORA.AudioServer.PathLib.Path path, SoloBusToFeed defaultValue, SoloBusToFeed[] choices = null, bool flag = false)
            : base(name, regularity, regular, index, StandardLegends.SoloBusAssignmentFunctionLegends, defaultValue, flag, choices ?? filterAndcurrentKeywords)
        {
            this.path = path;
        }

        protected override void UpdateHardware()
        {
            foreach (var e in path.AllProcessingBlocks.OfType<LineLoader>())
            {
                e.DisconnectResource(CurrentEnumValue.EnumValue);
            }
        }
    }
}
