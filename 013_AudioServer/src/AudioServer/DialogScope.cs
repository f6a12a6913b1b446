/*
 * Builds one BookmarkProvider per monitor-section regular, plus a dual-mode switch, and keeps the
 * sections' enable state in step with that switch. The first section is always enabled; the second
 * is enabled only in dual mode. Each change of mode rewrites the channel assigner's map so that
 * each enabled section's regular maps to its one-based number. In dual mode, IncreasePlugin limits
 * every section's Main format to 5.1.
 */
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
    /// <summary>
    /// Monitor Section Top Level Source Switching and Management.
    /// </summary>
    internal class DialogScope
    {
        public const AssignerRegularity queryHeader = AssignerRegularity.MonitorSection;

        public static readonly FormatId nodeLength = new FormatId("5.1", 6);

        /// <summary>
        /// Indexed by regular minus the minimum regular, and sized to the count of monitor-section
        /// regulars.
        /// </summary>
        private readonly BookmarkProvider[] currentKeywords = new BookmarkProvider[AssignerRegularityHelper.NumRegulars(DialogScope.queryHeader)];
        private readonly TextFileConverter firstUserData;
        /// <summary>
        /// Last known dual-mode state. It starts false, so only the first section is enabled after
        /// construction.
        /// </summary>
        private bool timerMap;

        /// <summary>
        /// Make all of the CentreSections and associated things.
        /// </summary>
        public DialogScope()
        {
            this.firstUserData = new TextFileConverter("MonitorSectionDualMode", AssignerRegularity.MonitorLeft, 0, 0, this);

            // One IconStack is shared by all sections, and only the section with the minimum
            // regular is passed true as primary.
            var iconStack = new IconStack();
            int min = AssignerRegularityHelper.Min(DialogScope.queryHeader);
            int max = AssignerRegularityHelper.Max(DialogScope.queryHeader);
            for (int queryHeader = min; queryHeader <= max; ++queryHeader)
            {
                var isPrimary = queryHeader == min;
                this.currentKeywords[queryHeader - min] = new BookmarkProvider(DialogScope.queryHeader, queryHeader, iconStack, isPrimary);
            }

            UpdateMatrixEnableState();
        }

        public BookmarkProvider JoinCommand(int queryHeader)
        {
            return currentKeywords.FirstOrDefault(queryHeader1 => queryHeader1.Regular == queryHeader);
        }

        #region Private Methods

        private void UpdateMatrixEnableState()
        {
            currentKeywords[0].AllocateImage = true;
            currentKeywords[1].AllocateImage = timerMap;
            UpdateProcessManager();
        }

        private void UpdateProcessManager()
        {
            // When no channel assigner is found for the monitor section, the map is left as it is.
            var monitorSectionChanAssigner = CommandResolver.BuildAssistant.FreeCondition(DialogScope.queryHeader);
            if (monitorSectionChanAssigner != null)
            {
                var chansInMatrix = monitorSectionChanAssigner.ClearView();
                foreach (BookmarkProvider currentMatrix in currentKeywords.Where(queryHeader => queryHeader.AllocateImage))
                {
                    // Only enabled sections are written; with dual mode on, the first two sections
                    // map their regulars to 1 and 2.
                    chansInMatrix[currentMatrix.Regular] = currentMatrix.AddAspect;
                }

                monitorSectionChanAssigner.IncreasePlugin(chansInMatrix);
            }
        }

        #endregion

        #region Assigner Functions Update Triggers

        /// <summary>
        /// Update active matrix settings.
        /// </summary>
        public void ClosePartition()
        {
            var dualMode = this.firstUserData.CurrentBoolValue.BoolValue;
            // Acts only when the switch value differs from the stored state, so repeated updates
            // with the same value do not rewrite the map.
            if (this.timerMap != dualMode)
            {
                this.timerMap = dualMode;
                UpdateMatrixEnableState();
            }
        }

        /// <summary>
        /// Limit the main format of the given section to 5.1 when it is wider.
        /// </summary>
        private void DoAdjustInputSourcePFL(BookmarkProvider matrix)
        {
            var matrixDestination = matrix.Formatter.DeleteStub(MonitorSectionFormatCategory.Main);
            // A null format is left alone, and a format is replaced only when it has more than 6
            // components, so 5.1 itself and narrower formats are kept.
            if (matrixDestination != null && matrixDestination.NumComponents > nodeLength.NumComponents)
            {
                matrix.Formatter.ClosePartition(nodeLength);
            }
        }

        public void IncreasePlugin()
        {
            if (this.timerMap)
            {
                foreach (var currentMatrix in currentKeywords)
                    DoAdjustInputSourcePFL(currentMatrix);
            }
        }
        #endregion
    }
}
