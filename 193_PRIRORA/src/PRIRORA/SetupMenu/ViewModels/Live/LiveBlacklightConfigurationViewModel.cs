/*
 * Describes which Blacklight ports each console model may configure, as a singleton specialisation
 * of the shared bulk I/O configuration. Its children are every port view model in
 * LiveBlacklightPortViewModel.All. For a given model, the base class asks the three overrides
 * which port entries to offer, whether numbering runs contiguously and whether cards are grouped.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using Severity;
    using UIFramework;
    using ViewModel.IO;

    public sealed class LiveBlacklightConfigurationViewModel : BulkIoConfigurationViewModel
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(LiveBlacklightConfigurationViewModel));

        /// <summary>
        /// Static initializers run in textual order, so this set and the trace source exist before
        /// Instance is built below.
        /// </summary>
        private static readonly HashSet<Model> ModelsNumberingPortsContiguously = new HashSet<Model>
        {
            Model.L100,
            Model.L100,
            Model.L44,
            Model.L86,
            Model.L111,
            Model.L112,
            Model.L20SE
        };

        private LiveBlacklightConfigurationViewModel()
        {
            AddChildren(LiveBlacklightPortViewModel.All.Cast<ViewModel>());
            FinishInit();
        }

        public static LiveBlacklightConfigurationViewModel Instance { get; } = new LiveBlacklightConfigurationViewModel();

        public override string Classification => "BLII";

        protected override IEnumerable<MadiPortRangeViewModel> GetAvailableCards(Model model)
        {
            switch (model)
            {
                case Model.L100:
                case Model.L44:
                case Model.L86:
                case Model.L111:
                case Model.L112:
                case Model.L20SE:
                    // These models get only the entry for the lowest channel, because All is
                    // ordered by ascending channel.
                    return LiveBlacklightPortViewModel.GetAllMadiOnBlacklightViewModels().Take(1);

                case Model.L500:
                case Model.L550:
                case Model.L450:
                case Model.L650:
                    return LiveBlacklightPortViewModel.GetAllMadiOnBlacklightViewModels();

                // An unknown model is logged as a warning and offered no ports instead of causing
                // an exception.
                default:
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Unsupported model \"{0}\"", model);
                    return Enumerable.Empty<MadiPortRangeViewModel>();
            }
        }

        protected override bool IsNumberingPortsContiguously(Model model)
        {
            return ModelsNumberingPortsContiguously.Contains(model);
        }

        protected override bool IsGroupingCards(Model model)
        {
            // Blacklight ports are never grouped, whatever the model.
            return false;
        }
    }
}
