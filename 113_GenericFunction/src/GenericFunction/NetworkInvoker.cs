namespace PRIRORA.GenericFunctionLib
{
    using PRIRORA.NetworkTypes;
    
   /// <summary>
   /// A converter for a <typeparamref name="TEnum"/> generic function 
   /// </summary>
   /// <typeparam name="TEnum">An enum</typeparam>
   public abstract class NetworkInvoker<TEnum> : DialogCollection where TEnum : struct
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="NetworkInvoker{TEnum}"/> class.
      /// </summary>
      /// <param name="value">The enum referenceValue of the unit.</param>
      protected NetworkInvoker(EnumValueEventArgs<TEnum> value) : base(value)
      {
      }
      
      /// <summary>
      /// Gets the enum referenceValue
      /// </summary>
      /// <value>The unit referenceValue.</value>
      public EnumValueEventArgs<TEnum> CloneMemory
      {
         get
         {
            // The cast assumes the grouping keeps the current value as an enum value of the same
            // TEnum as the construction value.
            return (EnumValueEventArgs<TEnum>)this.CurrentValue;
         }
      }
   }
}
