using PRIRORA.FrontPanel.Shared.TileManagement;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.TileManagement
{
    /// <summary>
    /// Fixes the processing sections a control tile can scroll through. The array is passed to the
    /// base in this order, so adding or reordering entries changes the list.
    /// </summary>
    internal class TileQuickControlScrollSelector : TileQuickScrollSelector
    {
        /// <summary>
        /// Each entry pairs a state with a name string. Mute group and VCA also give a second name
        /// and one regularity. Master, stem and aux give a second name plus a local and a remote
        /// regularity. Entries with only one name carry no regularity.
        /// </summary>
        public TileQuickControlScrollSelector()
            : base(new[]
            {
               new AssignerStateLookup(AssignerStateEnum.InputSelected,      "SelectInput"),
               new AssignerStateLookup(AssignerStateEnum.MuteGroupSelected,  "SelectMG",            "SelectedMuteGroupAndSelectFPMuteGroupPage",    NetworkTypes.AssignerRegularity.MuteGroup),
               new AssignerStateLookup(AssignerStateEnum.VCASelected,        "SelectVCA",           "SelectedVCA",                                  NetworkTypes.AssignerRegularity.VCA),
               new AssignerStateLookup(AssignerStateEnum.FaderSelected,      "SelectFader"),
               new AssignerStateLookup(AssignerStateEnum.MasterSelected,     "SelectMaster",        "SelectedMaster",                               NetworkTypes.AssignerRegularity.FaderMaster,    NetworkTypes.AssignerRegularity.RemoteFaderMaster),
               new AssignerStateLookup(AssignerStateEnum.StemSelected,       "SelectStem",          "SelectedStem",                                 NetworkTypes.AssignerRegularity.Stem,           NetworkTypes.AssignerRegularity.RemoteStem),
               new AssignerStateLookup(AssignerStateEnum.AuxSelected,        "SelectAux",           "SelectedAux",                                  NetworkTypes.AssignerRegularity.Aux,            NetworkTypes.AssignerRegularity.RemoteAux),
               new AssignerStateLookup(AssignerStateEnum.EqSelected,         "SelectEQ"),
               new AssignerStateLookup(AssignerStateEnum.DynSelected,        "SelectDynamics"),
               new AssignerStateLookup(AssignerStateEnum.PannerSelected,     "SelectPanner"),
               new AssignerStateLookup(AssignerStateEnum.AllPassSelected,    "SelectAllPassDelay"),
               new AssignerStateLookup(AssignerStateEnum.InsertASelected,    "SelectInsertA"),
               new AssignerStateLookup(AssignerStateEnum.InsertBSelected,    "SelectInsertB"),
               new AssignerStateLookup(AssignerStateEnum.ChanConfigSelected, "SelectConfig")
            })
        { }   
    }
}
