namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// A fader that tells the value standing at a place along its track, for the scales and
   /// labels drawn beside it.
   /// </summary>
   public interface IFaderControl
   {
      /// <summary>
      /// The value at the given position: 0.0 at the top or left, 1.0 at the bottom or right.
      /// </summary>
      double GetValue(double relXPosition);
   }
}
