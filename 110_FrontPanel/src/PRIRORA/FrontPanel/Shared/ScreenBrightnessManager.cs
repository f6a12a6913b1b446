namespace PRIRORA.FrontPanel.Shared
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;
   using PRIRORA.AssignerLib;
   using PRIRORA.CmdInterp;
   using PRIRORA.GenericFunctionLib;
   using PRIRORA.FrontPanel.Shared.ScreenBrightness;
   using PRIRORA.NetworkTypes;
   using AssignerArgs = NetworkTypes.AssignerArgs;
   using ScreenConfiguration = PRIRORA.ScreenConfigurationLib.ScreenConfiguration;
   using ScreenSettings = PRIRORA.ScreenConfigurationLib.ScreenSettings;
   using Severity;
   using PRIRORA.RalneRen.Brightness;
   using PRIRORA.UtilsLib;

   /// <summary>
   /// Singleton class that manages Screen Brightness Appliers and the Brightness Controls
   /// </summary>
   public class ScreenBrightnessManager
   {
      private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ScreenBrightnessManager", SourceLevels.Information);

      /// <summary>Set the screen brightness value to half brightness.</summary>
      private static readonly RealValueEventArgs MiddleBrightness = new RealValueEventArgs(50);

      /// <summary>
      /// Initializes a new instance of the <see cref="ScreenBrightnessManager"/> class.
      /// </summary>
      public ScreenBrightnessManager()
      {
         // Only one manager may exist; the static instance is set at the end of this constructor,
         // so a second construction trips this assert.
         PriroraAssert.Assert(instance == null, "Trying to create multiple ScreenBrightnessAppliers");

         this.brightnessControl = new EventAssignerControl("BrightnessApplier.BrightnessValueCtrl", AssignerRegularity.PerConsole, 0, 0);
         this.brightnessControl.PrepareChanged += this.OnPrepareEventReceived;
         this.brightnessControl.DisplayChanged += this.OnEventReceived;

         // The swapper is not stored; it calls AssignFunctionForCurrentSurface back, which assigns
         // the brightness control to the "ScreenBrightness" function for the surface in use.
         new ScreenBrightnessFunctionsSwapper(this.AssignFunctionForCurrentSurface);

         this.screenBrightnessFunction = new BrightnessFunction("TileScreenBrightnessFunction", AssignerRegularity.PerConsole, 0, 0, MiddleBrightness);

         // The Where query is deferred, so enabledSreens is enumerated again by Count() below and
         // re-reads the screen configuration each time.
         var enabledSreens = ScreenConfiguration.Instance.GetScreens().Where(x => x.BrightnessEnabled);

         foreach (var screen in enabledSreens)
         {
            // Only screens with BrightnessEnabled get an applier; the others are never dimmed,
            // hibernated or put in standby by this class.
            this.screenBrightnessAppliers.Add(new ScreenBrightnessApplier(screen));
            Tracer.TraceEvent(TraceEventType.Information, 0, "Created brightness control for {0}", screen.DeviceId);
         }

         Tracer.TraceEvent(TraceEventType.Information, 0, "Created {0} brightness controls", enabledSreens.Count());

         // Set up a command to set min and max values from the simulator
         this.AddSimulatorCommands();

         // Register that we are created
         instance = this;
      }

      // There can be only one
      private static ScreenBrightnessManager instance = null;

      /// <summary>List of screens I control.</summary>
      private readonly List<ScreenBrightnessApplier> screenBrightnessAppliers = new List<ScreenBrightnessApplier>();

      // Hold the current brightness
      #region Screen brightness

      private readonly EventAssignerControl brightnessControl;
      private readonly BrightnessFunction screenBrightnessFunction;
      private bool isScreenHibernating = false;
      private double currentBrightness;
      #endregion

      // Hold list of screens to put in standby
      #region Screens to blank

      private IEnumerable<string> screensThatWantToBeBlanked = new List<string>();
      #endregion

      /// <summary>
      /// Deploy the command.
      /// </summary>
      /// <param name="functionRegularity">The function regularity.</param>
      /// <param name="id">The identifier.</param>
      /// <param name="location">The location.</param>
      private void AssignFunctionForCurrentSurface(AssignerRegularity functionRegularity, int id, AssignerFunctionLocation location)
      {
         Assigner.TheAssigner.AssignByName(this.brightnessControl, "ScreenBrightness", functionRegularity, id, 0, location);
      }

      /// <summary>
      /// Called when an event arrives for the BrightnessControl
      /// </summary>
      /// <param name="sender">sender of eventargs</param>
      /// <param name="e">PrepareEventArgs</param>
      private void OnPrepareEventReceived(object sender, PrepareEventArgs e)
      {
         if (e is RealPrepareEventArgs realEventArgs)
         {
            // Each prepare event is cloned once, and every applier then receives that same copy
            // rather than the event that was raised.
            RealPrepareEventArgs copiedRealEventArgs = (RealPrepareEventArgs)realEventArgs.Clone();

            // Tell the screen brightness applier what we've got
            foreach (var screenBrightnessApplier in this.screenBrightnessAppliers)
            {
               screenBrightnessApplier.UpdateLaw(copiedRealEventArgs);
            }
         }
      }

      /// <summary>
      /// Called when an event arrives for the BrightnessControl.
      /// </summary>
      /// <param name="sender">Sender of eventargs.</param>
      /// <param name="eventArgValue">ValueEventArgs.</param>
      private void OnEventReceived(object sender, ValueEventArgs eventArgValue)
      {
         if (eventArgValue is RealValueEventArgs realEventArgs)
         {
            // The received value is kept even while hibernating, so that leaving hibernation
            // restores it without a new event.
            this.currentBrightness = realEventArgs.RealValue;
            this.SendToApplier();
         }
      }

      #region Hibernation

      /// <summary>Sets the hibernation state for the Screens</summary>
      /// <param name="isHibernating">Whether the screen is hibernating or not.</param>
      public void SetHibernationState(bool isHibernating)
      {
         this.isScreenHibernating = isHibernating;
         this.SendToApplier();
      }

      /// <summary>Sends the brightness value to the functions.</summary>
      private void SendBrightnessValueToFunctions()
      {
         // Hibernation forces the function value to 0, but the appliers below are still given
         // currentBrightness, not this zeroed value.
         double brightness = this.isScreenHibernating ? 0d : this.currentBrightness;

         // The false argument and the AssignerFunction origin mark this write as coming from this
         // code rather than from a user control.
         this.screenBrightnessFunction.SetValue(new RealValueEventArgs(brightness), false, FunctionNewValueOrigin.Unknown);
      }
      #endregion

      #region Blanking

      /// <summary>Sets the screens to standby.</summary>
      /// <param name="listOfScreensInStandby">The list of hashed device ids</param>
      public void SetScreensToStandby(List<string> listOfScreensInStandby)
      {
         // The list is stored by reference, so later changes the caller makes to it are seen on
         // the next send.
         this.screensThatWantToBeBlanked = listOfScreensInStandby;
         this.SendToApplier();
      }
      #endregion

      #region Combined sending
      /// <summary>Sends the current values to my appliers.</summary>
      private void SendToApplier()
      {
         // The function is written before the appliers are updated, so the hibernation value is
         // published on every brightness, hibernation or standby change.
         this.SendBrightnessValueToFunctions();

         foreach (var screenBrightnessApplier in this.screenBrightnessAppliers)
         {
            // Screens are matched by exact DeviceId string; a screen absent from the standby list
            // is taken out of standby on every send.
            bool isStandby = this.screensThatWantToBeBlanked.Contains(screenBrightnessApplier.DeviceId);
            // Set the screen to standby before we set the brightness since the function is write only
            // which will cause the applier to read the last known brightness of the screen before sending the standby command
            screenBrightnessApplier.SetScreenToStandby(isStandby);
            screenBrightnessApplier.SetBrightnessPercent(this.currentBrightness);
         }
      }
      #endregion

      #region Simulator Commands

      /// <summary>Add a simulator command to update the MinValue and MaxValue of the applier.</summary>
      private void AddSimulatorCommands()
      {
         Cmd miniCommand = new Cmd("setMIN", "Set min brightness", this.SetMinCommand, new MandatoryArgument("min", "Min screen brightness"));
         Cmd maxCommand = new Cmd("setMAX", "Set max brightness", this.SetMaxCommand, new MandatoryArgument("max", "Max screen brightness"));

         CmdLevel screenCommandGroup = new CmdLevel("SCReen", "Screen brightness test commands");
         screenCommandGroup.AddCmd(miniCommand);
         screenCommandGroup.AddCmd(maxCommand);
         Singleton<Interp>.Instance.AddCmd(screenCommandGroup);
      }

      /// <summary>Sets the min command.</summary>
      /// <param name="argValues">The argument values.</param>
      private void SetMinCommand(UserArgumentValues argValues)
      {
         int minValue;
         argValues.GetInt32ValueForArgument("min", out minValue);
         foreach (ScreenBrightnessApplier screenBrightnessApplier in this.screenBrightnessAppliers)
         {
            // A negative argument wraps on the cast to uint; for example -1 becomes 4294967295.
            screenBrightnessApplier.MinValue = (uint)minValue;
         }
      }

      /// <summary>Sets the max command.</summary>
      /// <param name="argValues">The argument values.</param>
      private void SetMaxCommand(UserArgumentValues argValues)
      {
         int maxValue;
         argValues.GetInt32ValueForArgument("max", out maxValue);
         foreach (ScreenBrightnessApplier screenBrightnessApplier in this.screenBrightnessAppliers)
         {
            // Same wrap as setMIN, and nothing here checks that max stays above min.
            screenBrightnessApplier.MaxValue = (uint)maxValue;
         }
      }
      #endregion
   }
}
