namespace PRIRORA.UtilsLib
{
   using System;

   /// <summary>Represents a connection of an attribute to a property.</summary>
   /// <typeparam name="TPropertyAttribute">
   /// The type of the attribute associated with some property.
   /// </typeparam>
   /// <typeparam name="TPropertyValue">The type of the value of that property.</typeparam>
   public class ClientInvoker<TPropertyAttribute, TPropertyValue> where TPropertyAttribute : Attribute
   {
      /// <summary>The attribute.</summary>
      public readonly TPropertyAttribute attribute;

      /// <summary>The property value.</summary>
      public readonly TPropertyValue value;

      /// <summary>Initializes a new instance of the <see cref="ClientInvoker{TPropertyAttribute, TPropertyValue}"/> class.</summary>
      /// <param name="tPropertyAttribute">The attribute.</param>
      /// <param name="propertyValue">The property value.</param>
      public ClientInvoker(TPropertyAttribute tPropertyAttribute, TPropertyValue propertyValue)
      {
         // The instance only pairs the two values. A null attribute or a default value is stored
         // as given.
         this.attribute = tPropertyAttribute;
         this.value = propertyValue;
      }
   }
}
