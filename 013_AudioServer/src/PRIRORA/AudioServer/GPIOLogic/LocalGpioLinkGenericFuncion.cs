using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


// ReSharper disable once CheckNamespace

// ! IMPORTANT: do not change this namespace.
namespace PRIRORA.AudioServer.GPIOLogic
{
   /// <summary>
   /// The namespace must stay unchanged (see the note above it). Each instance creates its own
   /// PathEditor and therefore takes a new slot that is never released.
   /// </summary>
   public class LocalGpioLinkGenericFuncion : BoolGenericFunction
   {
      private readonly global::AudioServer.PathEditor pathEditor;
      private readonly NetworkFunctionId linkedFunction;
      private readonly ushort gpioNumber;

      public LocalGpioLinkGenericFuncion(BoolValueEventArgs initVal, NetworkFunctionId linkedFunctionId, ushort gpioNum)
         : base(initVal)
      {
         linkedFunction = linkedFunctionId;
         gpioNumber = gpioNum;
         pathEditor = new global::AudioServer.PathEditor();
      }

      /// <summary>
      /// Enable or disable this function
      /// </summary>
      public void Enable(bool enable)
      {
         GenericAssignerFunction.SetValidity(enable);
         // Routes exist only while the function is both valid and its value is true. Disabling
         // always removes them.
         UpdateRoutes(enable && CurrentBoolValue.BoolValue);
      }

      /// <summary>
      /// Adds or removes routes for a gpio, also configures the gpio to enable or disable output
      /// </summary>
      private void UpdateRoutes(bool enabled)
      {
         if (enabled)
         {
            // Routes are made before the function is assigned, so the first display change already
            // reaches a routed output.
            pathEditor.MakeRoutes(gpioNumber);
            pathEditor.AssignFunction(linkedFunction);
         }
         else
         {
            // This also runs when no routes were ever made, so removal must tolerate empty state.
            pathEditor.RemoveAssignmentAndRoutes();
         }
      }

      protected override void UpdateHardware()
      {
         UpdateRoutes(CurrentBoolValue.BoolValue);
      }
   }
}
