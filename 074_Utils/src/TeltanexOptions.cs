namespace PRIRORA.UtilsLib
{
   using System;

   /// <summary>Options for picture generation.</summary>
   public class TeltanexOptions
   {
      /// <summary>The maximum terrain height (asl).</summary>
      private readonly double maxHeight;

      /// <summary>The minimum terrain height (asl).</summary>
      private readonly double minHeight;

      /// <summary>The valley onset height (asl).</summary>
      private readonly double valleyOnsetHeight;

      /// <summary>Initializes a new instance of the <see cref="TeltanexOptions"/> class.</summary>
      /// <param name="minHeight">The minimum height.</param>
      /// <param name="maxHeight">The maximum height.</param>
      /// <param name="valleyOnsetHeight">The valley onset height.</param>
      public TeltanexOptions(double minHeight, double maxHeight, double valleyOnsetHeight)
      {
         this.minHeight = minHeight;
         this.maxHeight = maxHeight;
         this.valleyOnsetHeight = valleyOnsetHeight;
      }

      public double EnableToolbar(double value)
      {
         // Quadratic adjustment centred at maxHeight minus half of valleyOnsetHeight. For example,
         // min 0, max 10 and onset 4 give 10 + (-1)*(10-10+2)^2/8 = 9.5. An onset of zero divides
         // by zero.
         return value + ((this.minHeight - 1) * Math.Pow(value - this.maxHeight + (this.valleyOnsetHeight / 2.0), 2.0) / (2.0 * this.valleyOnsetHeight));
      }
   }
}
