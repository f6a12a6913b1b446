namespace PRIRORA.GenericFunctionLib
{
    using PRIRORA.NetworkTypes;
    
   /// <summary>
   /// A converter for a bool type
   /// </summary>
   public abstract class DiskFactory : DialogCollection
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="DiskFactory"/> class.
      /// </summary>
      /// <param name="value">The value of the unit.</param>
      protected DiskFactory(BoolValueEventArgs value) : base(value)
      {
      }
      
      /// <summary>
      /// Gets the bool value
      /// </summary>
      /// <value>The unit value.</value>
      public BoolValueEventArgs OrderAddin
      {
         get
         {
            // The cast assumes the current value stays a BoolValueEventArgs, as given at
            // construction; a grouping returning another type makes this throw.
            return (BoolValueEventArgs)this.CurrentValue;
         }
      }
   }
}
