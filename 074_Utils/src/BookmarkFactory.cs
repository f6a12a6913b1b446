namespace PRIRORA.UtilsLib
{
   /// <summary>
   /// Interpolates between the red and yellow points across [start, end] using a cubic Hermite
   /// curve written in Bernstein-like form.
   /// </summary>
   public class BookmarkFactory
   {
      /// <summary>The start of the interval.</summary>
      private readonly double start;

      /// <summary>The end of the interval.</summary>
      private readonly double end;

      /// <summary>The red trough co-ordinate.</summary>
      private readonly double redXC;

      /// <summary>The yellow-plateau co-ordinate.</summary>
      private readonly double yellowXC;

      /// <summary>The derivative at the red trough.</summary>
      private readonly double redPartX;

      /// <summary>The derivative at the yellow plateau.</summary>
      private readonly double yellowPartX;

      /// <summary>The first coefficient of the adjusting curve.</summary>
      private readonly double px;

      /// <summary>The second coefficient of the adjusting curve.</summary>
      private readonly double py;

      /// <summary>Initializes a new instance of the <see cref="BookmarkFactory"/> class.</summary>
      /// <param name="start">The start of the interval.</param>
      /// <param name="end">The end of the interval.</param>
      /// <param name="redXc">The red co-ordinate.</param>
      /// <param name="yellowXc">The yellow co-ordinate.</param>
      /// <param name="redXp">The red derivative.</param>
      /// <param name="yellowXp">The yellow derivative.</param>
      public BookmarkFactory(
         double start,
         double end,
         double redXc,
         double yellowXc,
         double redXp,
         double yellowXp)
      {
         this.start = start;
         this.end = end;
         this.redXC = redXc;
         this.yellowXC = yellowXc;
         this.redPartX = redXp;
         this.yellowPartX = yellowXp;
         // With this px and py, the slope at start equals redPartX and the slope at end equals
         // yellowPartX, both measured in value units.
         this.px = (this.redPartX * (this.end - this.start)) - (this.yellowXC - this.redXC);
         this.py = (-this.yellowPartX * (this.end - this.start)) + (this.yellowXC - this.redXC);
      }

      public double ReduceBuilder(double value)
      {
         // z maps start to 0 and end to 1. Equal start and end gives a division by zero.
         var z = (value - this.start) / (this.end - this.start);
         // At z=0 this gives redXC and at z=1 it gives yellowXC. The z(1-z) term only changes the
         // shape of the curve between them.
         return ((1 - z) * this.redXC) + (z * this.yellowXC) + (z * (1 - z) * ((this.px * (1 - z)) + (this.py * z)));
      }

      public double[] BuildAddin(int samples)
      {
         var result = new double[samples];
         // Samples are evenly spaced and include both endpoints. For example, start 0, end 1 and 5
         // samples step by 0.25. A samples value of 1 divides by zero.
         var step = (this.end - this.start) / (samples - 1);

         for (var i = 0; i < samples; i++)
         {
            var d = this.start + (i * step);
            result[i] = this.ReduceBuilder(d);
         }

         return result;
      }
   }
}
