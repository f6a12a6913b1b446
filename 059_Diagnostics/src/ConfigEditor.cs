/*
 * Provides the AUTOreset console command, which switches the profiler's auto-resetting on or off,
 * sets the interval between resets and then prints the resulting settings. The handler applies the
 * mode first, then the duration, and finally calls ListProcess to report the state, unless the
 * mode text is rejected.
 */
namespace PRIRORA.Diagnostics
{
   using System;
   using PRIRORA.CmdInterp;

   internal sealed class ConfigEditor
   {
      private const String CmdName = "AUTOreset";
      private const String ModeArg = "mode";
      private const String OnOffValues = "\"on\" or \"off\"";
      private const String DurationArg = "duration";

      private readonly TemplateEditor _profiler;

      public ConfigEditor(TemplateEditor profiler)
      {
         this._profiler = profiler;
         this.Cmd = new Cmd(ConfigEditor.CmdName,
                            "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                            this.ExtractComponent,
                            new OptionalArgument(ConfigEditor.ModeArg, "Set the profiler reset mode to {0}.", ConfigEditor.OnOffValues),
                            new SwitchValueArgument('d', ConfigEditor.DurationArg, "Set the duration (in seconds) between auto-resets."));
      }

      public Cmd Cmd { get; private set; }

      private void ExtractComponent(UserArgumentValues uav)
      {
         if (uav.GetValueForArgument(ConfigEditor.ModeArg, out String mode))
         {
            // Compared case-insensitively, so "ON" works. Any other text returns at once, before
            // the duration is applied or the summary printed.
            switch (mode.ToLower())
            {
               case "on":
                  this._profiler.JoinVector = true;
                  break;
               case "off":
                  this._profiler.JoinVector = false;
                  break;
               default:
                  Console.WriteLine(@"Invalid mode ""{0}""; enter {1}", mode, ConfigEditor.OnOffValues);
                  return;
            }
         }
         // Applied independently of the mode, so a duration alone changes only the interval; for
         // example 90 is shown as 00:01:30 in the summary. Any Int32 value reaches the setter
         // unchanged.
         if (uav.GetInt32ValueForArgument(ConfigEditor.DurationArg, out int seconds))
         {
            this._profiler.ListConnection = TimeSpan.FromSeconds(seconds);
         }

         this.ListProcess();
      }

      private void ListProcess()
      {
         Console.WriteLine("Auto-resetting is {0}.", this._profiler.JoinVector ? "enabled" : "disabled");
         Console.WriteLine("Auto-reset duration is {0}.", this._profiler.ListConnection);

         // The time until the next reset is shown only while auto-resetting is enabled.
         if (this._profiler.JoinVector)
         {
            Console.WriteLine("Next auto-reset is in {0}.", this._profiler.RebuildControl);
         }
      }
   }
}
