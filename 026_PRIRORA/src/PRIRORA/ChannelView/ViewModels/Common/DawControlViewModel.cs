/*
 * Builds one popout view model for each regular of the PerDawControlMidiPort regularity, adds each
 * one as a child, and keeps one of them selected. Load opens a scope that carries the Daw. prefix
 * and passes it to the scoped-child loader while the scope is still alive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ChannelView.ViewModels.Common;

public class DawControlViewModel : ContainerViewModel
{
    private const string NAME_PREFIX = "Daw.";

    private readonly Dictionary<int, DawPopoutViewModel> dawPopoutViewModels;

    public DawControlViewModel()
    {

        // The dictionary is keyed by regular number, and ToDictionary throws if AllRegulars yields
        // the same number twice.
        dawPopoutViewModels = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort).ToDictionary(regular => regular, regular => new DawPopoutViewModel(regular));
        dawPopoutViewModels.Values.ForEach(AddPopoutAsChild);

        // The lowest regular starts out selected, so it must be one of the dictionary keys or the
        // indexer throws.
        SelectedDawViewModel = dawPopoutViewModels[AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort)];
    }

    public Dictionary<int, DawPopoutViewModel> DawPopoutViewModels => dawPopoutViewModels;

    private DawPopoutViewModel selectedDawViewModel;
    public DawPopoutViewModel SelectedDawViewModel
    {
        get => selectedDawViewModel;
        set
        {
            // Returning early on the same reference avoids raising a change notification when
            // nothing changed.
            if (ReferenceEquals(selectedDawViewModel, value))
            {
                return;
            }

            selectedDawViewModel = value;
            OnPropertyChanged(nameof(SelectedDawViewModel));
        }
    }



    public override void Load()
    {
        base.Load();

        // The scope is disposed at the end of Load, after LoadAllScopedChildren has used it.
        using var assignerScope = new AssignerScope
        {
            NamePrefix = NAME_PREFIX,
        };

        LoadAllScopedChildren(assignerScope);

    }

    private void AddPopoutAsChild(DawPopoutViewModel popout)
    {

        AddChildren(popout);
    }
}
