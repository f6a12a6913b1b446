/*
 * Holds two ordered lists of enum values: one of AssignerRegularity values and one of AutoSection
 * values. Both are static and built once when the type is first used, so callers read them
 * straight from the type, and the empty constructor adds nothing. Each value's index follows the
 * order written here, and readonly fixes only the field references, so the lists' contents can
 * still be changed through them.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
    internal class ClientProviderServerLayout
    {
        /// <summary>
        /// Holds 61 AssignerRegularity values, mostly in pairs with the _on value directly before
        /// its _off value, so Straight_on is at index 0 and Straight_off at 1. S_on at index 24 and
        /// the six HyperPunctuate entries at indices 39 to 44 have no _off partner, so from
        /// Smart_on at index 25 onward each pair starts at an odd index, ending with
        /// Straight_Quint_5_Divisions_On_Pulse_off at index 60. Inserting or removing an entry
        /// shifts the index of every later one.
        /// </summary>
        public static readonly List<AssignerRegularity>  nextPropStore =
     new List<AssignerRegularity>
     {
      AssignerRegularity.Straight_on,
      AssignerRegularity.Straight_off,
      AssignerRegularity.Oddbeats_Straight_on,
      AssignerRegularity.Oddbeats_Straight_off,
      AssignerRegularity.Triplet_Straight_on,
      AssignerRegularity.Triplet_Straight_off,
      AssignerRegularity.Oddbeats_Triplet_Straight_on,
      AssignerRegularity.Oddbeats_Triplet_Straight_off,
      AssignerRegularity.Punctuate_Straight_on,
      AssignerRegularity.Punctuate_Straight_off,
      AssignerRegularity.Oddbeats_Punctuate_Straight_on,
      AssignerRegularity.Oddbeats_Punctuate_Straight_off,
      AssignerRegularity.Straight_Loop_on,
      AssignerRegularity.Straight_Loop_off ,
      AssignerRegularity.Triplet_Straight_Loop_on,
      AssignerRegularity.Triplet_Straight_Loop_off ,
      AssignerRegularity.Punctuate_Straight_Loop_on,
      AssignerRegularity.Punctuate_Straight_Loop_off ,
      AssignerRegularity.Straight_Swing_on,
      AssignerRegularity.Straight_Swing_off ,
      AssignerRegularity.Oddbeats_Triplet_Straight_Swing_on,
      AssignerRegularity.Oddbeats_Triplet_Straight_Swing_off ,
      AssignerRegularity.Oddbeats_Punctuate_Straight_Swing_on,
      AssignerRegularity.Oddbeats_Punctuate_Straight_Swing_off ,
      AssignerRegularity.S_on,
      AssignerRegularity.Smart_on,
      AssignerRegularity.Smart_off,
      AssignerRegularity.Static_Smart_on,
      AssignerRegularity.Static_Smart_off ,
      AssignerRegularity.Odd_Beats_Static_Smart_on,
      AssignerRegularity.Odd_Beats_Static_Smart_off,
      AssignerRegularity.Triplet_Static_Smart_on,
      AssignerRegularity.Triplet_Static_Smart_off ,
      AssignerRegularity.Odd_Beats_Triplet_Static_Smart_on,
      AssignerRegularity.Odd_Beats_Triplet_Static_Smart_off,
      AssignerRegularity.Drum_on,
      AssignerRegularity.Drum_off,
      AssignerRegularity.Smart_no_beat_on,
      AssignerRegularity.Smart_no_beat_off,
      AssignerRegularity.HyperPunctuate_on,
      AssignerRegularity.Triplet_HyperPunctuate_on,
      AssignerRegularity.Even_HyperPunctuate_on,
      AssignerRegularity.Even_Triplet_HyperPunctuate_on,
      AssignerRegularity.Odd_HyperPunctuate_on,
      AssignerRegularity.Odd_Triplet_HyperPunctuate_on,
      AssignerRegularity.Odd_Triplet_3_Rhythm_Straight_on,
      AssignerRegularity.Odd_Triplet_3_Rhythm_Straight_off,
      AssignerRegularity.Odd_Triplet_4_Rhythm_Straight_on,
      AssignerRegularity.Odd_Triplet_4_Rhythm_Straight_off,
      AssignerRegularity.Odd_Triplet_3_Rhythm_Static_Smart_on,
      AssignerRegularity.Odd_Triplet_3_Rhythm_Static_Smart_off,
      AssignerRegularity.Odd_Triplet_4_Rhythm_Static_Smart_on,
      AssignerRegularity.Odd_Triplet_4_Rhythm_Static_Smart_off,
      AssignerRegularity.Straight_QU_on,
      AssignerRegularity.Straight_QU_off,
      AssignerRegularity.Straight_Triplet_3_Divisions_On_Division_on,
      AssignerRegularity.Straight_Triplet_3_Divisions_On_Division_off,
      AssignerRegularity.Straight_Quint_5_Divisions_On_Division_on,
      AssignerRegularity.Straight_Quint_5_Divisions_On_Division_off,
      AssignerRegularity.Straight_Quint_5_Divisions_On_Pulse_on,
      AssignerRegularity.Straight_Quint_5_Divisions_On_Pulse_off


     };

        /// <summary>
        /// Has no body; both lists are built by the static initializers, not here, so no instance
        /// is needed to read them.
        /// </summary>
        public ClientProviderServerLayout()
        {
        }

        /// <summary>
        /// Holds 45 AutoSection values in the written order, from Left_Right_On_and_Off at index 0
        /// to Continue_to_Loop_Current_Section at index 44. The order is not alphabetical:
        /// Go_to_Section_C is at index 12, while Go_To_Section_A comes at 28. The three
        /// End_and_Return entries ending in then_Trans, at indices 16 to 18, are followed by their
        /// then_Return counterparts at 19 to 21 in the same sequence.
        /// </summary>
        public static readonly List<AutoSection> syncObjectCache =
     new List<AutoSection>
     { AutoSection.Left_Right_On_and_Off,
      AutoSection.Left_On_and_Completely_Right_Off,
      AutoSection.Edit_Left_on_and_Right_off,
      AutoSection.Edit_Left_on_and_Right_on_Main_Section_Shifts_With_History,
      AutoSection.Edit_Left_on_and_Right_on_Main_Section_Shifts_Without_History,
      AutoSection.Cue_Shifts_as_Section,
      AutoSection.Cue_Loops_as_Section,
      AutoSection.Cue_Loop_go_inside_as_Section,
      AutoSection.New_Section_Go_Inside_and_Loop,
      AutoSection.New_Sections_Go_Inside_but_do_not_Loop,
      AutoSection.Go_to_Arranger_Start,
      AutoSection.Go_to_Intro_or_Beginning,
      AutoSection.Go_to_Section_C,
      AutoSection.Go_to_Section_D,
      AutoSection.Continue_to_Loop_Main_Section_and_Exclude_Autofills,
      AutoSection.Continue_to_Loop_Mian_Section_and_Include_Autofills,
     AutoSection.End_and_Return_Start_of_Section_after_Pre_Roll_optional_Countdown_then_Trans,
      AutoSection.End_and_Return_Start_of_Section_without_Pre_Roll_but_with_Countdown_then_Trans,
      AutoSection.End_and_Return_Start_of_Section_without_Pre_Roll_and_Countdown_then_Trans,
      AutoSection.End_and_Return_Start_of_Section_after_Pre_Roll_optional_Countdown_then_Return,
      AutoSection.End_and_Return_Start_of_Section_without_Pre_Roll_but_with_Countdown_then_Return,
      AutoSection.End_and_Return_Start_of_Section_without_Pre_Roll_and_Countdown_then_Return,
      AutoSection.If_Cue_is_inside_Main_Section_Shift_will_work_and_stay_in_this_section,
      AutoSection.Cue_Shifts,
      AutoSection.Immediate_Cue_Shifts,
      AutoSection.Cue_Shifting_Main,
      AutoSection.Cue_Loops,
      AutoSection.Cue_Loops_Main,
      AutoSection.Go_To_Section_A,
      AutoSection.Go_To_Section_B,
      AutoSection.Go_to_Section_X,
      AutoSection.Go_to_Section_Y,
      AutoSection.Go_To_Section_Z,
      AutoSection.Continue_to_Loop_Main_Section,
      AutoSection.Stop_at_End_of_Section,
      AutoSection.Go_to_Section_E,
      AutoSection.Go_to_Section_F,
      AutoSection.Cue_Shifts_Main,
      AutoSection.Immediate_Cue_Shifts_Main,
      AutoSection.Immediate_Cue_Loops,
      AutoSection.Immediate_Cue_Loops_Main,
      AutoSection.Go_to_Section_G,
      AutoSection.Go_to_Section_H,
      AutoSection.Go_to_Ending,
      AutoSection.Continue_to_Loop_Current_Section

     };
    }
}
