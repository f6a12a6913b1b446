/*
 * Holds two static ordered lists of enum values from PRIRORA.NetworkTypes: one of 46
 * AssignerRegularity values and one of 40 AutoSection values. The AutoSection list follows the
 * first 40 AssignerRegularity entries name for name, from the serial number entry through
 * INPUT_GAIN. The last six AssignerRegularity entries, from INPUT_VARIABLE to INPUT_MUTE_GROUP,
 * have no counterpart in the AutoSection list.
 */
namespace ViewModel
{
  using System.Collections.Generic;

  using PRIRORA.NetworkTypes;

	/// <summary>
	/// The type has only static members and no instance state, and both lists are built once by the
	/// static field initializers before first use.
	/// </summary>
	internal class PaneInvokerAspectToken
	{
    #region Fields

    /// <summary>
    /// readonly fixes only the field reference: the list itself can still be changed, and any
    /// change is seen by every reader of the field. Entries keep the order written here, with the
    /// six extra input entries after INPUT_GAIN.
    /// </summary>
    public static readonly List<AssignerRegularity> queryID = new List<AssignerRegularity>
    {
      AssignerRegularity.SERIALNUMBER,
      AssignerRegularity.MIXERNAME,
      AssignerRegularity.CLOCK_SOURCE,
      AssignerRegularity.CLOCK_RATE,
      AssignerRegularity.FORMAT,
      AssignerRegularity.M_C_FORMAT,
      AssignerRegularity.SRC_I_FORMAT,
      AssignerRegularity.SRC_O_FORMAT,
      AssignerRegularity.SUB_MONITOR,
      AssignerRegularity.METERING,
      AssignerRegularity.CILCKORIGIN,
      AssignerRegularity.CLOCKSTATE,
      AssignerRegularity.TIMER_1,
      AssignerRegularity.TIMER_2,
      AssignerRegularity.TIMER_3,
      AssignerRegularity.DSP,
      AssignerRegularity.LIBRARY_NAME,
      AssignerRegularity.ACTIVE_SCENE,
      AssignerRegularity.AUDITION_MODE,
      AssignerRegularity.UTILITY,
      AssignerRegularity.GPI_INPUT_INDEX,
      AssignerRegularity.GPI_INPUT_NAME,
      AssignerRegularity.GPI_INPUT_ACTIVE_STATUS,
      AssignerRegularity.GPI_INPUT_STATUS,
      AssignerRegularity.GPO_OUTPUT_INDEX,
      AssignerRegularity.GPO_OUTPUT_NAME,
      AssignerRegularity.GPO_OUTPUT_ACTIVE_STATUS,
      AssignerRegularity.GPO_OUTPUT_STATUS,
      AssignerRegularity.INPUT_TYPE,
      AssignerRegularity.INPUT_INDEX,
      AssignerRegularity.INPUT_STATUS,
      AssignerRegularity.INPUT_SCENE,
      AssignerRegularity.OUTPUT_TYPE,
      AssignerRegularity.OUTPUT_INDEX,
      AssignerRegularity.OUTPUT_STATUS,
      AssignerRegularity.OUTPUT_SCENE,
      AssignerRegularity.INPUT_NAME,
      AssignerRegularity.OUTPUT_NAME,
      AssignerRegularity.OUTPUT_PHASE,
      AssignerRegularity.INPUT_GAIN,
      AssignerRegularity.INPUT_VARIABLE,
      AssignerRegularity.INPUT_FADER_LEVEL,
      AssignerRegularity.INPUT_ON,
      AssignerRegularity.INPUT_INVERT,
      AssignerRegularity.INPUT_HF_ATTENUATION,
      AssignerRegularity.INPUT_MUTE_GROUP
    };

    /// <summary>
    /// Has 40 entries against 46 in queryID, so a position from 40 to 45 exists only in queryID; up
    /// to position 39 the two lists hold matching names in the same order.
    /// </summary>
    public static readonly List<AutoSection> activeFont = new List<AutoSection>
    {
      AutoSection.SERIAL_NUMBER,
      AutoSection.MIXER_NAME,
      AutoSection.CLOCK_SOURCE,
      AutoSection.CLOCK_RATE,
      AutoSection.FORMAT,
      AutoSection.M_C_FORMAT,
      AutoSection.SRC_I_FORMAT,
      AutoSection.SRC_O_FORMAT,
      AutoSection.SUB_MONITOR,
      AutoSection.METERING,
      AutoSection.CILCKORIGIN,
      AutoSection.CLOCKSTATE,
      AutoSection.TIMER_1,
      AutoSection.TIMER_2,
      AutoSection.TIMER_3,
      AutoSection.DSP,
      AutoSection.LIBRARY_NAME,
      AutoSection.ACTIVE_SCENE,
      AutoSection.AUDITION_MODE,
      AutoSection.UTILITY,
      AutoSection.GPI_INPUT_INDEX,
      AutoSection.GPI_INPUT_NAME,
      AutoSection.GPI_INPUT_ACTIVE_STATUS,
      AutoSection.GPI_INPUT_STATUS,
      AutoSection.GPO_OUTPUT_INDEX,
      AutoSection.GPO_OUTPUT_NAME,
      AutoSection.GPO_OUTPUT_ACTIVE_STATUS,
      AutoSection.GPO_OUTPUT_STATUS,
      AutoSection.INPUT_TYPE,
      AutoSection.INPUT_INDEX,
      AutoSection.INPUT_STATUS,
      AutoSection.INPUT_SCENE,
      AutoSection.OUTPUT_TYPE,
      AutoSection.OUTPUT_INDEX,
      AutoSection.OUTPUT_STATUS,
      AutoSection.OUTPUT_SCENE,
      AutoSection.INPUT_NAME,
      AutoSection.OUTPUT_NAME,
      AutoSection.OUTPUT_PHASE,
      AutoSection.INPUT_GAIN
    };

    #endregion
  }
}
