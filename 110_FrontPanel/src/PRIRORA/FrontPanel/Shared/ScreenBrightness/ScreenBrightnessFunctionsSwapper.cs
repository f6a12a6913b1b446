namespace PRIRORA.FrontPanel.Shared.ScreenBrightness
{
   using System;
   using PRIRORA.NetworkTypes;
   using PRIRORA.RalneRen.Platform.SettingsViewer;

   /// <summary>
   /// Follows the app network mode and hands the brightness functions' regularity, regular and
   /// location for the current mode to its callback: the console's own functions (here, regular 0
   /// or the connection index), or, on a surface that controls an app over the network, the
   /// functions of that connection on the audio server.
   /// </summary>
   public class ScreenBrightnessFunctionsSwapper
   {
      private readonly Action<AssignerRegularity, int, AssignerFunctionLocation> assignFunctions;
      private readonly object syncLock = new object();

      public ScreenBrightnessFunctionsSwapper(Action<AssignerRegularity, int, AssignerFunctionLocation> assignFunctions)
      {
         lock (this.syncLock)
         {
            this.assignFunctions = assignFunctions;
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += this.OnAppModeChanged;
            this.OnAppModeChanged(this, EventArgs.Empty);
         }
      }

      private void OnAppModeChanged(object sender, EventArgs e)
      {
         lock (this.syncLock)
         {
            var currentMode = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            if (currentMode == null)
            {
               return;
            }

            var regularity = AssignerRegularity.PerConsole;
            var regular = currentMode.ConnectionIndex ?? 0;
            var location = AssignerFunctionLocation.Here;
            switch (currentMode.Mode)
            {
               case AppNetworkMode.Local:
                  regularity = AssignerRegularity.PerLocalAutomatedSurface;
                  location = AssignerFunctionLocation.AudioServer;
                  break;
               case AppNetworkMode.Remote:
                  regularity = AssignerRegularity.PerRemoteAutomatedSurface;
                  location = AssignerFunctionLocation.AudioServer;
                  break;
            }

            this.assignFunctions(regularity, regular, location);
         }
      }
   }
}
