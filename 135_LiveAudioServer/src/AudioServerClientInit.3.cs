/*
 * Sets up the audio-server client at its local location. It fixes the order in which project
 * sections load. After loading, it builds the assigner functions, watches command-mode changes and
 * starts the background checker. Entering passive mode turns off the assigner's input timeout, and
 * going from passive to immediate turns it back on after a delay.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  internal class AudioServerClientInit : ClientInit
  {
    public AudioServerClientInit(ComponentType componentType) : base(componentType, ClientLocation.AcLocal)
    {
    }

    #region LoadOrderList Override

    /// <summary>
    /// Each read builds a new list, so a caller that changes it does not affect later reads.
    /// </summary>
    public override List<string> LoadOrderList => new[]
    {
      "LegacyBeforeLoad",
      "InteropDisables",
      "Misc",
      "PathProcessing",
      "Matrices",
      "MuteGroup",
      "Fader",
      "Meter",
      "Project Snapshot",
      "Changes Snapshot",
      "Cue#",
      "Cue List",
      "IO Configuration",
      "Routes",
      "Solo",
      "PanningSetup",
      "LegacyLoadOnly"
    }.ToList();

    #endregion

    public override void DoLateInitTasks(Client client)
    {
      Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();
      client.CommandModeChanged += OnCommandModeChanged;
      Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
    }

    private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
    {
      if (e.NewMode == CommandMode.Passive)
      {
        Assigner.TheAssigner.DisableInputtimout();
      }
      else if (e.OldMode == CommandMode.Passive
        && e.NewMode == CommandMode.Immediate)
      {
        Assigner.TheAssigner.EnableInputTimoutAfterDelay();
      }
    }
  }
}
