/*
 * Enum function that chooses which solo, AFL or PFL bus a path feeds. A static constructor builds
 * the default set of selectable buses and the default choice from console options, once. The
 * instance constructor hands both to EditorManager. Each hardware update pushes the current choice
 * to every GroupInfo block of the stored path.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Represents the solo bus function.
    /// <para>SoloBus function handles which bus should be paired with the solo collection.</para>
    /// </summary>
    internal class BookmarkTable : EditorManager<SoloBusToFeed>
    {
        #region Private Fields

        private readonly Path path;

        #endregion Private Fields

        #region Public Static Fields

        /// <summary>
        /// Default selectable buses: SoloBus1 to SoloBus4 when HasSoloBussesAndChans is set,
        /// followed by AflBus1, AflBus2, PflBus1 and PflBus2 when HasAflPflBusPaths is set. With
        /// both options set this holds 8 values, and with neither it is an empty array.
        /// </summary>
        public static readonly SoloBusToFeed[] dataLengthAndreasonCount;
        /// <summary>
        /// Default value: AflBus1 when HasAflPflBusPaths is set, otherwise SoloBus1.
        /// </summary>
        public static readonly SoloBusToFeed messageIDAndreasonCount;

        #endregion Public Static Fields

        #region Public Constructors

        /// <summary>
        /// The bool keywords goes to EditorManager's no-storage flag. A null reasonInstance falls
        /// back to dataLengthAndreasonCount as the allowed values.
        /// </summary>
        public BookmarkTable(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, Path activeNames, SoloBusToFeed colorEnabled, SoloBusToFeed[] reasonInstance = null, bool keywords = false) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.SoloBusAssignmentFunctionLegends, colorEnabled, keywords, reasonInstance ?? dataLengthAndreasonCount)
        {
            path = activeNames;
        }

        #endregion Public Constructors

        #region Static Constructor

        /// <summary>
        /// Runs once before the type is first used, so later option changes do not alter the two
        /// defaults.
        /// </summary>
        static BookmarkTable()
        {
            IEnumerable<SoloBusToFeed> soloBusPaths = Options.Options.HasSoloBussesAndChans ? new SoloBusToFeed[] { SoloBusToFeed.SoloBus1, SoloBusToFeed.SoloBus2, SoloBusToFeed.SoloBus3, SoloBusToFeed.SoloBus4 } : Enumerable.Empty<SoloBusToFeed>();
            IEnumerable<SoloBusToFeed> aflPflBuses = Options.Options.HasAflPflBusPaths ? new SoloBusToFeed[] { SoloBusToFeed.AflBus1, SoloBusToFeed.AflBus2, SoloBusToFeed.PflBus1, SoloBusToFeed.PflBus2 } : Enumerable.Empty<SoloBusToFeed>();
            dataLengthAndreasonCount = soloBusPaths.Concat(aflPflBuses).ToArray();

            messageIDAndreasonCount = Options.Options.HasAflPflBusPaths ? SoloBusToFeed.AflBus1 : SoloBusToFeed.SoloBus1;
        }

        #endregion Static Constructor

        #region Protected Overrides

        protected override void UpdateHardware()
        {
            // OfType skips every processing block that is not a GroupInfo.
            foreach (GroupInfo pct in path.AllProcessingBlocks.OfType<GroupInfo>())
            {
                pct.FormatPath(CurrentEnumValue.EnumValue);
            }
        }

        #endregion Protected Overrides
    }
}
