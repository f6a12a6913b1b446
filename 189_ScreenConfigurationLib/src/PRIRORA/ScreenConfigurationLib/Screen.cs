namespace PRIRORA.ScreenConfigurationLib
{
   using System.Windows;

   /// <summary>
   /// Delegates for screen changes.
   /// </summary>
   public delegate void ScreenChangedDelegate(ScreenSettings screen, ScreenOperation operation);

   /// <summary>
   /// Various power states.
   /// </summary>
   public enum PowerState
   {
      /// <summary>
      /// The numbering starts at 1 for On, and NotDefined marks a state that is unknown or was
      /// never set.
      /// </summary>
      NotDefined = 0,
      On = 1,
      Standby = 2,
      Suspend = 3,
      ReducedPowerOff = 4,
      Off = 5,
   };

   /// <summary>
   /// Screen operations.
   /// </summary>
   public enum ScreenOperation
   {
      /// <summary>
      /// These values are passed with the screen to ScreenChangedDelegate.
      /// </summary>
      Add = 0,
      Remove = 1,
      Change = 2,
   };

}
