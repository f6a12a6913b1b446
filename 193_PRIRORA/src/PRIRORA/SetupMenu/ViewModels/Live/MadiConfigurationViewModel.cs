/*
 * Describes which MADI buffer cards each console model exposes, as a singleton specialisation of
 * the shared bulk I/O configuration, and publishes whether the current model is the L100. Its
 * children are all MadiBufferCardViewModel entries. For each model, the base class queries the
 * overrides for the cards to show, the grouped cards, contiguous numbering and grouping. The
 * model-change handler is hooked in the constructor and run once, so IsL100Variant is correct from
 * the start.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes;
    using Severity;
    using UIFramework;
    using ViewModel.IO;
    using ViewModel.SystemCapabilities;

    public sealed class MadiConfigurationViewModel : BulkIoConfigurationViewModel
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(MadiConfigurationViewModel));

        /// <summary>
        /// Unlike the Blacklight set, this set also has L450 and L650 numbering ports contiguously.
        /// </summary>
        private static readonly HashSet<Model> s_modelsNumberingPortsContiguously = new HashSet<Model>
        {
            Model.L100,
            Model.L100,
            Model.L44,
            Model.L86,
            Model.L111,
            Model.L112,
            Model.L20SE, 
            Model.L450,
            Model.L650
        };

        /// <summary>
        /// Only L550 groups cards, matching the only model for which GetAvailableGroupedCards
        /// returns anything.
        /// </summary>
        private static readonly HashSet<Model> s_modelsGroupingCards = new HashSet<Model>
        {
            Model.L550,
            Model.L550
        };

        bool _isL100Variant;

        private MadiConfigurationViewModel()
        {
            AddChildren(MadiBufferCardViewModel.All.Cast<ViewModel>());
            FinishInit();

            ModelViewModel.Instance.CurrentChanged += ModelChanged;
            ModelChanged(this, System.EventArgs.Empty);
        }

        public static MadiConfigurationViewModel Instance { get; } = new MadiConfigurationViewModel();

		private void ModelChanged(object sender, System.EventArgs e)
		{
            var current = ModelViewModel.Instance.Current;

            // True only while the current model is L100; any other model clears it.
            IsL100Variant = current == Model.L100 || current == Model.L100;
		}

        public bool IsL100Variant   
		{
            get => _isL100Variant;
            set
            {
                // Equal values return early, so PropertyChanged fires only when the flag actually
                // flips.
                if (_isL100Variant == value) return;

                _isL100Variant = value;
                OnPropertyChanged(nameof(IsL100Variant));
            }
		}

        public override string Classification => "MADI";

        /// <summary>
        /// Card counts grow with the model. L100 gets the first card, the next seven listed models
        /// get the first two, L500 gets three and L550 gets all of them. Take yields fewer cards if
        /// All holds fewer.
        /// </summary>
        protected override IEnumerable<MadiPortRangeViewModel> GetAvailableCards(Model model)
        {
            switch (model)
            {
                case Model.L100:
                    return MadiBufferCardViewModel.All.Take(1);

                case Model.L44:
                case Model.L86:
                case Model.L112:
                case Model.L111:
                case Model.L20SE:
                case Model.L450:
                case Model.L650:
                    return MadiBufferCardViewModel.All.Take(2);

                case Model.L500:
                    return MadiBufferCardViewModel.All.Take(3);

                case Model.L550:
                    return MadiBufferCardViewModel.All;

                default:
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Unsupported model \"{0}\"", model);
                    return Enumerable.Empty<MadiPortRangeViewModel>();
            }
        }

        protected override IEnumerable<GroupedMadiBufferCardViewModel> GetAvailableGroupedCards(Model model)
        {
            if (model == Model.L550 || model == Model.L550)
            {
                return MadiBufferCardViewModel.AllGrouped;
            }

            // Other models are logged at Information level rather than Warning and get an empty
            // sequence.
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Model \"{0}\" does not support grouped MADI cards", model);
            return Enumerable.Empty<GroupedMadiBufferCardViewModel>();
        }

        protected override bool IsNumberingPortsContiguously(Model model)
        {
            return s_modelsNumberingPortsContiguously.Contains(model);
        }

        protected override bool IsGroupingCards(Model model)
        {
            return s_modelsGroupingCards.Contains(model);
        }
    }
}
