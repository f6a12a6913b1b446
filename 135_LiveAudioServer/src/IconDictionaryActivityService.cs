/*
 * Initialises the local-project audio server client. It supplies a fixed order of section names.
 * During late init it creates the audio server assigner functions, hooks command mode changes and
 * starts the server's background checker.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.JalveVik.AudioServer;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal class IconDictionaryActivityService : ClientInit
    {
        public IconDictionaryActivityService(ComponentType componentType)
            : base(componentType, ClientLocation.LocalProject)
        {
        }

        public override List<string> LoadOrderList
        {
            get
            {
                // A fresh list is built on every read, so changes a caller makes to it don't carry
                // over to the next read.
                return new[]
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
            }
        }

        public override void DoLateInitTasks(Client client)
        {
            Singleton<Project>.Instance.CreateAudioServerAssignerFunctions();
            client.CommandModeChanged += OnCommandModeChanged;
            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        /// <summary>
        /// Entering Command mode turns the assigner's input timeout off. Only a switch from Command
        /// straight to Data turns it back on, after a delay; other transitions leave it unchanged.
        /// </summary>
        private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs args)
        {
            if (args.NewMode == CommandMode.Command)
            {
                Assigner.TheAssigner.DisableInputtimout();
            }
            else if (args.OldMode == CommandMode.Command && args.NewMode == CommandMode.Data)
            {
                Assigner.TheAssigner.EnableInputTimoutAfterDelay();
            }
        }
    }
}
