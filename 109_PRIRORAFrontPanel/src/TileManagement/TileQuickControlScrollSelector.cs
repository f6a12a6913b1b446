/*
 * Defines the quick-scroll selector for control tiles as a fixed table of assigner states that is
 * passed to the base quick-scroll selector. The class adds no behaviour of its own. Each entry
 * pairs an assigner state with a select name. Entries that select a specific object also give a
 * second name and the assigner regularities they apply to.
 */
using PRIRORA.FrontPanel.Shared.TileManagement;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.TileManagement
{
    internal class TileQuickControlScrollSelector : TileQuickScrollSelector
    {
        /// <summary>
        /// All fourteen entries are built once per instance. Input, Fader, EQ, Dynamics, Panner,
        /// Delay, InsertA, InsertB and Config give only a state and one name. MG and VCA add a
        /// second name and one regularity. Master, Stem and Aux add two regularities each, a plain
        /// one and a Dry one. The Delay state maps to "SelectAllPassDelay", not a name built from
        /// the state.
        /// </summary>
        public TileQuickControlScrollSelector()
            : base(new[]
            {
               new AssignerStateLookup(AssignerStateEnum.Input,      "SelectInput"),
               new AssignerStateLookup(AssignerStateEnum.MG,  "SelectMG",            "SelectedMuteGroupAndSelectFPMuteGroupPage",    NetworkTypes.AssignerRegularity.PerMuteGroup),
               new AssignerStateLookup(AssignerStateEnum.VCA,        "SelectVCA",           "SelectedVCA",                                  NetworkTypes.AssignerRegularity.PerVca),
               new AssignerStateLookup(AssignerStateEnum.Fader,      "SelectFader"),
               new AssignerStateLookup(AssignerStateEnum.Master,     "SelectMaster",        "SelectedMaster",                               NetworkTypes.AssignerRegularity.PerMaster,    NetworkTypes.AssignerRegularity.PerDryMaster),
               new AssignerStateLookup(AssignerStateEnum.Stem,       "SelectStem",          "SelectedStem",                                 NetworkTypes.AssignerRegularity.PerStem,           NetworkTypes.AssignerRegularity.PerDryStem),
               new AssignerStateLookup(AssignerStateEnum.Aux,        "SelectAux",           "SelectedAux",                                  NetworkTypes.AssignerRegularity.PerAux,            NetworkTypes.AssignerRegularity.PerDryAux),
               new AssignerStateLookup(AssignerStateEnum.EQ,         "SelectEQ"),
               new AssignerStateLookup(AssignerStateEnum.Dynamics,        "SelectDynamics"),
               new AssignerStateLookup(AssignerStateEnum.Panner,     "SelectPanner"),
               new AssignerStateLookup(AssignerStateEnum.Delay,    "SelectAllPassDelay"),
               new AssignerStateLookup(AssignerStateEnum.InsertA,    "SelectInsertA"),
               new AssignerStateLookup(AssignerStateEnum.InsertB,    "SelectInsertB"),
               new AssignerStateLookup(AssignerStateEnum.Config, "SelectConfig")
            })
        { }   
    }
}
