/*
 * Links a console fader mute, chosen by index, to the GPI input with the given number. The mute
 * starts false and has a switch labelled "GLNK" and "Link to GPI" plus the number. The link state
 * is stored in the show file under the solo item type and is not grouped.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RecallableRouting;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
  public sealed class SoloGpiMuteLinkFunction : LocalGpioLinkGenericFuncion
  {
    public SoloGpiMuteLinkFunction(int index, bool isValid, ushort gpiNumber) : base(InitialValue,
      new NetworkFunctionId("FaderMute", AssignerRegularity.AtK, index, 0, AssignerFunctionLocation.AllKnobsConsole),
      gpiNumber)
    {
      SwitchGenericAssignerFunction linkSwitch;
      SetFunctions(linkSwitch = new SwitchGenericAssignerFunction("SoloGpiMuteLink", AssignerRegularity.AtK, index, 0,
        new[] { "GLNK", "Link to GPI " + gpiNumber }, this), new ShowfileStorageGenericStorage(
          this, GenericStorageProjectItemType.Solo),
        new NoGenericGrouping(this));
      // An invalid link marks its switch invalid, and a valid link keeps the switch's default
      // validity.
      if (!isValid)
      {
        linkSwitch.SetValidity(false);
      }
    }

    /// <summary>
    /// This field is static, so it is set before the base constructor call reads it, even though it
    /// is declared below.
    /// </summary>
    private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;
  }
}
