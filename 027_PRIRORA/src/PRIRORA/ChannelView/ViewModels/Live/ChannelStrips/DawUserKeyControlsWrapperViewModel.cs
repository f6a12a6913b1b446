/*
 * Holds one DAW popout view model per DAW control MIDI port, keyed by port number, plus a set of
 * user key buttons, all added as children. Selecting a popout or toggling IsUserKeysSelected
 * recomputes ActiveSelectedControlText, which reads "User Keys" while user keys are selected and
 * otherwise "DAW " followed by the selected popout's DawNum. Load binds every scoped child under
 * the "DawUserKeys." name prefix.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ChannelView.ViewModels.Common;
using PRIRORA.ChannelView.ViewModels.Common.UserKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
    public class DawUserKeyControlsWrapperViewModel : ContainerViewModel
    {
        private const string logCollection = "DawUserKeys.";
        private const string generatorPosition = "DAW";
        private const string userKeysText = "User Keys";
        private readonly Dictionary<int, DawPopoutViewModel> dataInitialized;
        private readonly UserKeyButtonsViewModel lineID;
        private DawPopoutViewModel logInitialized;
        private bool managerToken;
        private string activeContainer;

        public DawUserKeyControlsWrapperViewModel()
        {
            // Keys are the regular values of the per-port regularity; ToDictionary throws if a
            // value repeats.
            dataInitialized = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort)
                .ToDictionary(nameToken => nameToken, nameToken => new DawPopoutViewModel(nameToken));

            DawPopoutViewModels.Values.ForEach(AddDawPopout);

            AddChildren(lineID = new UserKeyButtonsViewModel());

            // Looks up the popout keyed by Min() of the regularity, throwing KeyNotFoundException
            // if no such key exists; the setter then fills ActiveSelectedControlText, for example
            // "DAW 1" when that popout's DawNum is 1.
            SelectedDawViewModel = DawPopoutViewModels[AssignerRegularity.PerDawControlMidiPort.Min()];
        }

        public Dictionary<int, DawPopoutViewModel> DawPopoutViewModels
        {
            get { return dataInitialized; }
        }

        public UserKeyButtonsViewModel UserKeyButtonsViewModel
        {
            get { return lineID; }
        }

        public DawPopoutViewModel SelectedDawViewModel
        {
            get
            { return logInitialized; }

            set
            {
                // Reassigning the current popout returns early, so no text update or change
                // notification is raised.
                if (logInitialized == value)
                {
                    return;
                }

                logInitialized = value;
                UpdateActiveSelectedControlText();
                OnPropertyChanged("SelectedDawViewModel");
            }
        }

        public bool IsUserKeysSelected
        {
            get
            { return managerToken; }

            set
            {
                if (managerToken == value)
                {
                    return;
                }

                managerToken = value;
                UpdateActiveSelectedControlText();
                OnPropertyChanged("IsUserKeysSelected");
            }
        }

        public string ActiveSelectedControlText
        {
            get
            {
                return activeContainer;
            }

            set
            {
                if (activeContainer == value)
                {
                    return;
                }
                activeContainer = value;
                OnPropertyChanged("ActiveSelectedControlText");
            }
        }

        public override void Load()
        {
            base.Load();

            // The scope is disposed once the children are loaded, so the prefix is applied only
            // while they load.
            using (var childScope = new AssignerScope {NamePrefix = logCollection})
            {
                LoadAllScopedChildren(childScope);
            }
        }

        private void UpdateActiveSelectedControlText()
        {
            if (IsUserKeysSelected)
            {
                ActiveSelectedControlText = userKeysText;
                return;
            }

            // Reached only when user keys are not selected, and SelectedDawViewModel must then be
            // non-null or reading DawNum throws.
            ActiveSelectedControlText = "DAW " + SelectedDawViewModel.DawNum;
        }

        private void AddDawPopout(DawPopoutViewModel dawPopout)
        {
            AddChildren(dawPopout);
        }
    }
}
