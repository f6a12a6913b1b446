namespace PRIRORA.FrontPanel.Shared
{
   using System;
   using PRIRORA.AssignerLib;
   using PRIRORA.FrontPanel.Shared.Functions;
   using PRIRORA.FrontPanel.Shared.ScreenBrightness;
   using PRIRORA.NetworkTypes;
   using PRIRORA.RalneRen.Brightness;
   using PRIRORA.StatusBarLib;
   using AssignerArgs = PRIRORA.NetworkTypes.AssignerArgs;

   /// <summary>
   /// Instance class that creates what is needed to nake store and recall of brightness settings work including the functions and the GUI methods.
   /// </summary>
   public class StoreAndRecallBrightnessControls
   {
      /// <summary>
      /// The surface uses 25 as its default brightness, while the screens and the lights use 50.
      /// </summary>
      private static readonly RealValueEventArgs brightEventArgument = new RealValueEventArgs(25);
      private static readonly RealValueEventArgs middleEventArgument = new RealValueEventArgs(50);

      /// <summary>
      /// Placeholder brightness control for surface.
      /// </summary>
      private readonly NetworkFunctionId surfacePlaceholderFunctionId;

      /// <summary>
      /// Placeholder brightness control for lights.
      /// </summary>
      private readonly NetworkFunctionId lightsPlaceholderFunctionId;

      /// <summary>
      /// Placeholder brightness control for screen.
      /// </summary>
      private readonly NetworkFunctionId screenPlaceholderFunctionId;

      /// <summary>
      /// Recall of default surface brightness.
      /// </summary>
      private readonly StoreRecallDefaultBrightnessAssignerFunction surfaceStoreRecallFunction;

      /// <summary>
      /// Store of current surface brightness.
      /// </summary>
      private readonly StoreRecallDefaultBrightnessAssignerFunction surfaceStoreRecallFunction1;

      /// <summary>
      /// Recall of default lights brightness.
      /// </summary>
      private readonly StoreRecallDefaultBrightnessAssignerFunction lightStoreRecallFunction;

      /// <summary>
      /// Store of current lights brightness.
      /// </summary>
      private readonly StoreRecallDefaultBrightnessAssignerFunction lightStoreRecallFunction1;

      /// <summary>
      /// Recall of default screen brightness.
      /// </summary>
      private readonly StoreRecallDefaultBrightnessAssignerFunction screenStoreRecallFunction;

      /// <summary>
      /// Store of current screen brightness.
      /// </summary>
      private readonly StoreRecallDefaultBrightnessAssignerFunction screenStoreRecallFunction1;

      /// <summary>
      /// Initializes a new instance of the <see cref="StoreAndRecallBrightnessControls"/> class.
      /// Creates store and recall functions for brightness controls for surface, lights and screen.
      /// </summary>
      public StoreAndRecallBrightnessControls()
      {
         // Create SurfaceBrightness function
         BrightnessFunction myBrightnessAssignerFunction = new BrightnessFunction("SurfaceBrightness", AssignerRegularity.PerConsole, 0, 0, brightEventArgument, new string[] { "Brt", "Surface Brightness" });

         // Create ScreenBrightness function
         BrightnessFunction myScreenBrightnessAssignerFunction = new BrightnessFunction("ScreenBrightness", AssignerRegularity.PerConsole, 0, 0, middleEventArgument, new string[] { "Brt", "Screen Brightness" });

         // Main functions are addressed only by their generic Id, with the other key parts left
         // null.
         NetworkFunctionId surfaceFunctionId = new NetworkFunctionId(myBrightnessAssignerFunction.GenericAssignerFunction.Id, null, null, null, null, null);
         NetworkFunctionId screenFunctionId = new NetworkFunctionId(myScreenBrightnessAssignerFunction.GenericAssignerFunction.Id, null, null, null, null, null);

         DefaultBrightnessFunction surfaceAssignerFunction = new DefaultBrightnessFunction("DefaultSurfaceBrightness", AssignerRegularity.PerConsole, 0, 0, brightEventArgument, new string[] { "DBrt", "Default Surface Brightness" });
         DefaultBrightnessFunction screenBrightnessAssignerFunction = new DefaultBrightnessFunction("DefaultScreenBrightness", AssignerRegularity.PerConsole, 0, 0, middleEventArgument, new string[] { "DBrt", "Default Screen Brightness" });

         // Each Default* function holds the stored default, and its id acts as a placeholder that
         // the store and recall functions copy to or from.
         this.surfacePlaceholderFunctionId = new NetworkFunctionId(surfaceAssignerFunction.GenericAssignerFunction.Id, null, null, null, null, null);
         this.screenPlaceholderFunctionId = new NetworkFunctionId(screenBrightnessAssignerFunction.GenericAssignerFunction.Id, null, null, null, null, null);

         // Create whatever I need for a recall function of Surface Brightness
         this.surfaceStoreRecallFunction = this.CreateStoreRecallFunction(
            surfaceFunctionId,
            this.surfacePlaceholderFunctionId,
            "RecallDefaultSurfaceBrightness",
            AssignerRegularity.PerConsole,
            0,
            0);

         // Create whatever I need for a store function of Surface Brightness
         this.surfaceStoreRecallFunction1 = this.CreateStoreRecallFunction(
            this.surfacePlaceholderFunctionId,
            surfaceFunctionId,
            "StoreDefaultSurfaceBrightness",
            AssignerRegularity.PerConsole,
            0,
            0,
            "Stored default surface brightness value");

         // Create whatever I need for a recall function of Screen Brightness
         this.screenStoreRecallFunction = this.CreateStoreRecallFunction(
            screenFunctionId,
            this.screenPlaceholderFunctionId,
            "RecallDefaultScreenBrightness",
            AssignerRegularity.PerConsole,
            0,
            0);

         // Create whatever I need for a store function of Screen Brightness
         this.screenStoreRecallFunction1 = this.CreateStoreRecallFunction(
            this.screenPlaceholderFunctionId,
            screenFunctionId,
            "StoreDefaultScreenBrightness",
            AssignerRegularity.PerConsole,
            0,
            0,
            "Stored default screen brightness value");

         // Without a light strip the light fields stay null, so ReassignLightsBrightnessFunctions
         // would throw a NullReferenceException if it were called.
         if (Options.Options.HasLightStrip)
         {
            // Create LightsBrightness function
            BrightnessFunction myLightsBrightnessAssignerFunction = new BrightnessFunction("LightsBrightness", AssignerRegularity.PerConsole, 0, 0, middleEventArgument, new string[] { "Brt", "Lights Brightness" });

            DefaultBrightnessFunction lightsBrightnessAssignerFunction = new DefaultBrightnessFunction("DefaultLightsBrightness", AssignerRegularity.PerConsole, 0, 0, middleEventArgument, new string[] { "DBrt", "Default Lights Brightness" });

            NetworkFunctionId lightsFunctionId = new NetworkFunctionId(myLightsBrightnessAssignerFunction.GenericAssignerFunction.Id, null, null, null, null, null);
            this.lightsPlaceholderFunctionId = new NetworkFunctionId(lightsBrightnessAssignerFunction.GenericAssignerFunction.Id, null, null, null, null, null);

            // Create whatever I need for a recall function of Lights Brightness
            this.lightStoreRecallFunction = this.CreateStoreRecallFunction(
               lightsFunctionId,
               this.lightsPlaceholderFunctionId,
               "RecallDefaultLightsBrightness",
               AssignerRegularity.PerConsole,
               0,
               0);

            // Create whatever I need for a store function of Lights Brightness
            this.lightStoreRecallFunction1 = this.CreateStoreRecallFunction(
               this.lightsPlaceholderFunctionId,
               lightsFunctionId,
               "StoreDefaultLightsBrightness",
               AssignerRegularity.PerConsole,
               0,
               0,
               "Stored default lights brightness value");
         }

         // The swapper is not kept; it calls ReassignSurfaceBrightnessFunctions when the functions
         // for the current surface change.
         new ScreenBrightnessFunctionsSwapper(this.ReassignSurfaceBrightnessFunctions);
      }

      /// <summary>
      /// Assigns the named control to the given function.
      /// </summary>
      /// <param name="controlName">
      /// The control name.
      /// </param>
      /// <param name="functionId">
      /// The function id.
      /// </param>
      private void BrightnessReceivedHandler(string controlName, NetworkFunctionId functionId)
      {
         AssignerControlLocation assignerControlLocation = AssignerControlLocation.FrontPanel;
         // Panels with a separate setup menu put the brightness controls in panel settings; others
         // put them in the Vgui location.
         if (Options.Options.HasSeparateSetupMenu)
         {
            assignerControlLocation = AssignerControlLocation.SetupMenu;
         }

         NetworkControlId networkControlId = new NetworkControlId(
            controlName,
            AssignerRegularity.PerConsole,
            0,
            0,
            assignerControlLocation);
         AssignerLib.Assigner.TheAssigner.AssignById(networkControlId, functionId);
      }

      /// <summary>
      /// Reassigns the brightness functions and controls for the current surface.
      /// </summary>
      /// <param name="functionRegularity">
      /// The function regularity.
      /// </param>
      /// <param name="id">
      /// The id.
      /// </param>
      /// <param name="location">
      /// The location.
      /// </param>
      private void ReassignSurfaceBrightnessFunctions(AssignerRegularity functionRegularity, int id, AssignerFunctionLocation location)
      {
         // Each brightness kind rewires its store and recall pair first, then binds both its
         // slider control and its text control to the same function.
         var networkFunctionId = new NetworkFunctionId("SurfaceBrightness", functionRegularity, id, 0, location);
         this.ReassignSurfaceBrightnessFunctions(networkFunctionId);
         this.BrightnessReceivedHandler("SurfaceBrightness", networkFunctionId);
         this.BrightnessReceivedHandler("SurfaceBrightnessText", networkFunctionId);

         var secondNetworkFunctionId = new NetworkFunctionId("ScreenBrightness", functionRegularity, id, 0, location);
         this.ReassignScreenBrightnessFunctions(secondNetworkFunctionId);
         this.BrightnessReceivedHandler("ScreenBrightness", secondNetworkFunctionId);
         this.BrightnessReceivedHandler("ScreenBrightnessText", secondNetworkFunctionId);

         if (Options.Options.HasLightStrip)
         {
            var thirdNetworkFunctionId = new NetworkFunctionId("LightsBrightness", functionRegularity, id, 0, location);
            this.ReassignLightsBrightnessFunctions(thirdNetworkFunctionId);
            this.BrightnessReceivedHandler("LightsBrightness", thirdNetworkFunctionId);
            this.BrightnessReceivedHandler("LightsBrightnessText", thirdNetworkFunctionId);
         }
      }

      /// <summary>
      /// Creates a store recall function for brightness controls.
      /// </summary>
      /// <param name="mainBrightnessFunction">
      /// The main brightness function.
      /// </param>
      /// <param name="defaultBrightnessFunction">
      /// The default brightness function.
      /// </param>
      /// <param name="functionName">
      /// Name of function in the DB
      /// </param>
      /// <param name="functionRegularity">
      /// The function regularity.
      /// </param>
      /// <param name="functionId">
      /// The function id.
      /// </param>
      /// <param name="functionLocation">
      /// The function location.
      /// </param>
      /// <param name="extraText">
      /// The text reported when a store happens.
      /// </param>
      /// <returns>
      /// A store recall function
      /// </returns>
      private StoreRecallDefaultBrightnessAssignerFunction CreateStoreRecallFunction(NetworkFunctionId mainBrightnessFunction, NetworkFunctionId defaultBrightnessFunction, string functionName, AssignerRegularity functionRegularity, int functionId, int functionLocation, string extraText = null)
      {
         StoreRecallDefaultBrightnessAssignerFunction storeRecallBrightnessFunction = new StoreRecallDefaultBrightnessAssignerFunction(mainBrightnessFunction, defaultBrightnessFunction, functionName, functionRegularity, functionId, functionLocation, extraText);

         // An event that is fired when we receive a store function
         storeRecallBrightnessFunction.ReportStoreEvent += this.StoreReceived;

         return storeRecallBrightnessFunction;
      }

      /// <summary>
      /// The store received.
      /// </summary>
      /// <param name="sender">
      /// The sender.
      /// </param>
      /// <param name="eventArgs">
      /// The event args.
      /// </param>
      private void StoreReceived(object sender, EventArgs eventArgs)
      {
         if (eventArgs is TextValueEventArgs textEvent)
         {
            // Only text events produce a status message; a store created without extraText passes
            // nothing here that would be shown.
            StatusBar.SendMessage(new StatusMsgEventArgs(textEvent.TxtValue, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
         }
      }

      /// <summary>
      /// Code that runs when a recall function is asking for a default value for Surface.
      /// </summary>
      /// <param name="newId">
      /// The nre id.
      /// </param>
      public void ReassignSurfaceBrightnessFunctions(NetworkFunctionId newId)
      {
         this.surfaceStoreRecallFunction.ReAssignFunctions(newId, this.surfacePlaceholderFunctionId);
         // The store and recall pair keep mirrored argument order: recall copies placeholder to
         // main, store copies main to placeholder.
         this.surfaceStoreRecallFunction1.ReAssignFunctions(this.surfacePlaceholderFunctionId, newId);
      }

      /// <summary>
      /// Code that runs when a store happens to the Lights Brightness store / recall function.
      /// </summary>
      /// <param name="newId">
      /// The new if of the current LightsBrightness value to stpre as default
      /// </param>
      public void ReassignLightsBrightnessFunctions(NetworkFunctionId newId)
      {
         this.lightStoreRecallFunction.ReAssignFunctions(newId, this.lightsPlaceholderFunctionId);
         this.lightStoreRecallFunction1.ReAssignFunctions(this.lightsPlaceholderFunctionId, newId);
      }

      /// <summary>
      /// Code that runs when a store happens to the Screen Brightness store / recall function.
      /// </summary>
      /// <param name="newId">
      /// The new if of the current ScreenBrightness value to stpre as default
      /// </param>
      public void ReassignScreenBrightnessFunctions(NetworkFunctionId newId)
      {
         this.screenStoreRecallFunction.ReAssignFunctions(newId, this.screenPlaceholderFunctionId);
         this.screenStoreRecallFunction1.ReAssignFunctions(this.screenPlaceholderFunctionId, newId);
      }
   }
}
